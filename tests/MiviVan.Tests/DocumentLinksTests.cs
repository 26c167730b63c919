/*
 * Tests how JalrelixProc counts the links in package XML into a DocBag, and how WordUtils selects,
 * deletes and replaces hyperlinks in the Word document that TestWord opens. Most tests load
 * linked.xml, whose eight hyperlinks name some fragments more than once, so the counts tell
 * mentions, fragments and documents apart. Process and GetUuidLinks read an XML string, while
 * WordUtils acts on the open document, so some tests insert the same XML into Word first.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.Utils;
using Xunit;

namespace MiviVan.Tests
{
    public class DocumentLinksTests
    {
        /// <summary>
        /// Fragment address without its query; the hyperlinks in linked.xml add "?uuid=12345.1"
        /// after it, yet the WordUtils calls below match them by this address.
        /// </summary>
        private const string Entry1 = "https://base.docs.example/12345/entry/1";
        /// <summary>
        /// Occurs twice in linked.xml, under the display texts "кодекс" and "кодексе".
        /// </summary>
        private const string SearchCode = "https://ivo.jalrelix.ru/proxy/service/search?text=code&uuid=0f8fad5b-d9cb-469f-a165-70867728950e";

        /// <summary>
        /// Renders each hyperlink as its display text, a space and JalrelixLink(), so the
        /// assertions can compare whole mentions as strings.
        /// </summary>
        private static List<string> Links(Document document)
        {
            return document.Hyperlinks.Cast<Hyperlink>().Select(h => h.TextToDisplay + " " + h.JalrelixLink()).ToList();
        }

        [Fact]
        public void PutLinksContentIsCountedIntoTheDocBag()
        {
            var document = TestWord.Open("plain.xml");
            var content = TestWord.Data("linked.xml");
            // Empties plain.xml and fills it with linked.xml, so the Word document and the string
            // given to Process hold the same content.
            document.Content.Delete();
            document.Content.InsertXML(content);

            var bag = new JalrelixProc().Process(content);

            // Of the 8 hyperlinks only 4 are counted: 12345.1 twice, and 12345.2 and 777.0 once
            // each, which gives 3 links on document 12345 and 2 distinct documents.
            Assert.Equal(4, bag.GetLinkCount());
            Assert.Equal(2, bag.GetDistinct());
            Assert.Equal(3, bag.GetLinkCount("12345"));
            Assert.Equal(new[] { "12345.1", "12345.2", "777.0" }, bag.GetUuids().OrderBy(x => x));
            // The summary says 4 links were placed on 2 documents, each noun in the Russian form
            // that goes with its number.
            Assert.Equal("Проставлено 4 ссылки на 2 документа", bag.SummaryText());
            Assert.Equal(8, document.Hyperlinks.Cast<Hyperlink>().Count());

            // Document 555 is new to the bag, so the distinct count goes from 2 to 3.
            bag.AddLink("https://base.docs.example/555/entry/3?uuid=555.3"); // ссылка после уточнения
            Assert.Equal(3, bag.GetDistinct());
        }

        [Fact]
        public void LocalVersionCountsLinksSplitByWordOnceAndSkipsTheBareAddress()
        {
            // One link with its fragment in the target, and two neighbouring pieces with the same
            // text and the same anchor on the bare address, as Word leaves a link it has split.
            const string content = @"<pkg:package xmlns:pkg='http://schemas.microsoft.com/office/2006/xmlPackage'>
  <pkg:part pkg:name='/word/_rels/document.xml.rels'><pkg:xmlData>
    <Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'>
      <Relationship Id='rId1' Target='http://local.example/#/document/12345/entry/1?uuid=12345.1'/>
      <Relationship Id='rId2' Target='http://local.example/'/>
      <Relationship Id='rId3' Target='http://local.example/'/>
    </Relationships></pkg:xmlData></pkg:part>
  <pkg:part pkg:name='/word/document.xml'><pkg:xmlData>
    <w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'><w:body><w:p>
      <w:hyperlink r:id='rId1'><w:r><w:t>статья</w:t></w:r></w:hyperlink>
      <w:hyperlink r:id='rId2' w:anchor='/document/777/entry/0?uuid=777.0'><w:r><w:t>закон</w:t></w:r></w:hyperlink>
      <w:hyperlink r:id='rId3' w:anchor='/document/777/entry/0?uuid=777.0'><w:r><w:t>закон</w:t></w:r></w:hyperlink>
    </w:p></w:body></w:document></pkg:xmlData></pkg:part>
</pkg:package>";
            var document = TestWord.Open("plain.xml");
            // Set after Open, because Open replaces GV.UserSettings with defaults.
            GV.UserSettings = new UserSettings { LinkVersionType = LinkVersionType.Local, LinkVersionLocal = "http://local.example" };
            document.Content.InsertXML(content);

            var bag = new JalrelixProc().Process(content);

            // The split pair counts once and the bare address adds no document, so 12345.1 and
            // 777.0 give 2 links on 2 documents.
            Assert.Equal("Проставлено 2 ссылки на 2 документа", bag.SummaryText());
            Assert.Equal(1, bag.GetLinkCount("777"));
        }

        /// <summary>
        /// The Russian nouns follow the number: 1 takes the singular, 12 (like 11 to 14) the
        /// genitive plural despite its last digit, and 22 the form used after 2 to 4.
        /// </summary>
        [Theory]
        [InlineData(1, "Проставлено 1 ссылка на 1 документ")]
        [InlineData(12, "Проставлено 12 ссылок на 12 документов")]
        [InlineData(22, "Проставлено 22 ссылки на 22 документа")]
        public void SummaryTextTakesTheWordFormsOfItsNumbers(int count, string expected)
        {
            TestWord.Open("plain.xml");
            var bag = new DocBag();
            for (int i = 1; i <= count; i++)
            {
                // Each link names its own document i with fragment i.0, so the link and document
                // counts both equal count.
                bag.AddLink($"https://base.docs.example/{i}/entry/0?uuid={i}.0");
            }

            Assert.Equal(expected, bag.SummaryText());
        }

        [Fact]
        public void GetUuidLinksKeepsEachSearchLinkUuidOnce()
        {
            // SearchCode occurs twice in linked.xml, yet its uuid is returned once.
            var uuids = new JalrelixProc().GetUuidLinks(TestWord.Data("linked.xml"));

            Assert.Equal(new[] { "0f8fad5b-d9cb-469f-a165-70867728950e", "7c9e6679-7425-40de-944b-e07fc1f90ae7" }, uuids);
        }

        [Fact]
        public void SelectHyperlinkByUrlSelectsTheNthMention()
        {
            var document = TestWord.Open("linked.xml");

            // Mention 2 of Entry1 starts at character 31; the call below, with no number, selects
            // the one at character 4.
            WordUtils.SelectHyperlinkByUrl(Entry1, 2);
            Assert.Equal(31, Globals.ThisAddIn.Application.Selection.Start);

            WordUtils.SelectHyperlinkByUrl(Entry1);
            Assert.Equal(4, Globals.ThisAddIn.Application.Selection.Start);

            document = TestWord.Open("plain.xml");
            GV.UserSettings = new UserSettings { LinkVersionType = LinkVersionType.Local, LinkVersionLocal = "http://local.example" };
            document.Content.InsertXML(@"<pkg:package xmlns:pkg='http://schemas.microsoft.com/office/2006/xmlPackage'>
  <pkg:part pkg:name='/word/_rels/document.xml.rels'><pkg:xmlData>
    <Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'>
      <Relationship Id='rId1' Target='https://d.docs.example/document/12345/entry/1?uuid=12345.1'/>
    </Relationships></pkg:xmlData></pkg:part>
  <pkg:part pkg:name='/word/document.xml'><pkg:xmlData>
    <w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'><w:body><w:p>
      <w:r><w:t xml:space='preserve'>См. </w:t></w:r><w:hyperlink r:id='rId1'><w:r><w:t>статью</w:t></w:r></w:hyperlink>
    </w:p></w:body></w:document></pkg:xmlData></pkg:part>
</pkg:package>");

            // The local-style address finds the link stored on another host by its document path;
            // the selection starts at 4, just after the four characters "См. ".
            WordUtils.SelectHyperlinkByUrl("http://local.example/#/document/12345/entry/1");
            Assert.Equal(4, Globals.ThisAddIn.Application.Selection?.Start);
        }

        [Fact]
        public void DeleteHyperlinkRemovesTheNthMentionOrAllAndKeepsTheText()
        {
            var document = TestWord.Open("linked.xml");
            var text = document.Content.WordOpenXML;

            // Number 2 removes the mention shown as "ст. 1"; its text stays in the document.
            WordUtils.DeleteHyperlink(Entry1, 2);
            Assert.DoesNotContain("ст. 1 " + Entry1 + "?uuid=12345.1", Links(document));
            Assert.Contains("статью 1 " + Entry1 + "?uuid=12345.1", Links(document));
            Assert.Contains("ст. 1", document.Content.WordOpenXML);

            // A number past the last mention removes nothing, so 7 links remain.
            WordUtils.DeleteHyperlink(Entry1, 5);
            Assert.Equal(7, Links(document).Count);

            // -1 removes every remaining mention of Entry1, leaving 6, and keeps the link to entry
            // 2 of the same document.
            WordUtils.DeleteHyperlink(Entry1, -1);
            Assert.Equal(6, Links(document).Count);
            Assert.DoesNotContain(Links(document), l => l.Contains("/12345/entry/1"));
            Assert.Contains("статью 2 https://base.docs.example/12345/entry/2?uuid=12345.2", Links(document));
        }

        [Fact]
        public void DeleteHyperlinkByTextRemovesOnlyThatMention()
        {
            var document = TestWord.Open("linked.xml");

            // Matches by address and display text together, so "статью 1" keeps its link.
            WordUtils.DeleteHyperlinkByText(Entry1, "ст. 1");

            Assert.Equal(new[] { "статью 1 " + Entry1 + "?uuid=12345.1" }, Links(document).Where(l => l.Contains("/12345/entry/1")));
        }

        [Fact]
        public void DeleteJalrelixSearchHyperlinksLeavesOtherLinks()
        {
            var document = TestWord.Open("linked.xml");

            WordUtils.DeleteJalrelixSearchHyperlinks();

            // The three search hyperlinks go, 8 down to 5, and GetUuidLinks then finds no uuid in
            // the document.
            Assert.Equal(5, Links(document).Count);
            Assert.DoesNotContain(Links(document), l => l.Contains("/proxy/service/search?"));
            Assert.Empty(new JalrelixProc().GetUuidLinks(document.Content.WordOpenXML));
        }

        [Fact]
        public void ReplaceHyperlinkTurnsTheSearchLinkIntoTheChosenDocument()
        {
            var document = TestWord.Open("linked.xml");
            const string chosen = "https://base.docs.example/555/entry/3?uuid=555.3";

            // Both mentions of SearchCode now point at the chosen address and are counted as 2
            // links on document 555; the other search link keeps its uuid.
            WordUtils.ReplaceHyperlink(SearchCode, chosen, "Гражданский кодекс");

            Assert.Contains("кодекс " + chosen, Links(document));
            Assert.Contains("кодексе " + chosen, Links(document));
            Assert.Equal(new[] { "7c9e6679-7425-40de-944b-e07fc1f90ae7" }, new JalrelixProc().GetUuidLinks(document.Content.WordOpenXML));
            Assert.Equal(2, new JalrelixProc().Process(document.Content.WordOpenXML).GetLinkCount("555"));
        }

        [Fact]
        public void DeleteAllHyperlinksClearsTheDocumentAndTheCachedBags()
        {
            var document = TestWord.Open("linked.xml");
            GV.DocBag = new JalrelixProc().Process(document.Content.WordOpenXML);

            WordUtils.DeleteAllHyperlinks();

            Assert.Empty(Links(document));
            // The bag cached in GV is cleared as well, while the link texts stay in the document.
            Assert.Null(GV.DocBag);
            Assert.Contains("статью 2", document.Content.WordOpenXML);
        }

        [Fact]
        public void EntryTextsFollowItsOwnMentionsWithinBounds()
        {
            TestWord.Open("linked.xml");
            GV.DocBag = new JalrelixProc().Process(TestWord.Data("linked.xml"));
            var entry = new Entry { Id = "12345.1", Url = Entry1 };

            // From all link texts the entry keeps only the mentions of its own address; its first
            // is "статью 1" at character 31.
            entry.SetText(WordUtils.GetLinkTexts());
            Assert.Equal("статью 1", entry.Text);
            Assert.Equal(31, entry.Pos);

            // With two mentions, a second step forward stays on mention 2; Descr then reads "2 of
            // 2 mentions of the fragment in the text".
            entry.IncreaseNum();
            entry.IncreaseNum();
            Assert.Equal("ст. 1", entry.Text);
            Assert.Equal("2/2 упоминание фрагмента в тексте", entry.Descr);

            // Stepping back likewise stops at mention 1.
            entry.DecreaseNum();
            entry.DecreaseNum();
            Assert.Equal("статью 1", entry.Text);
            Assert.Equal(1, entry.CurrentNum);
        }
    }
}
