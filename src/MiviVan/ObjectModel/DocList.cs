/*
 * Holds a list of documents read from JSON and runs bulk steps over it. These steps fill each
 * document from the current document's link texts, copy version data between lists by Id, set
 * change colors, and sort by position.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiviVan.Utils;
using MiviVan.State;
using Newtonsoft.Json;

namespace MiviVan.ObjectModel
{
    public class DocList
    {
        public List<Document> Data { get; set; }

        [JsonIgnore]
        public string Error { get; set; }

        internal void FillInfo()
        {
            // Link texts are read once, written to a fixed text file through
            // HyperlinkInfo.ListToText, then passed to every document.
            var doclinks = WordUtils.GetLinkTexts();
            File.WriteAllText("C:\\ProgramData\\Jalrelix\\linktexts.txt", HyperlinkInfo.ListToText(doclinks));

            foreach (var sl in Data)
            {
                sl.FillInfo(doclinks);
            }
        }

        /// <summary>
        /// Documents in to with no Id match in from stay unchanged; when Ids repeat in from, the
        /// first match is used.
        /// </summary>
        internal static void EnrichVer(DocList to, DocList from)
        {
            foreach (var docto in to.Data)
            {
                var docfrom = from.Data.FirstOrDefault(x => x.Id == docto.Id);
                if (docfrom != null)
                {
                    Document.EnrichVer(docto, docfrom);
                }
            }
        }

        internal void SetColors()
        {
            foreach (var doc in Data)
            {
                doc.SetChangedColors();
            }
        }

        //предыдущие папки - по порядку как в документе
        internal void Sort()
        {
            Data.Sort(new DocPosComparer());
        }
    }

    public class DocPosComparer : IComparer<Document>
    {
        /// <summary>
        /// A null on either side compares as equal to the other value.
        /// </summary>
        public int Compare(Document x, Document y)
        {
            if (x == null || y == null)
                return 0;

            return x.Pos.CompareTo(y.Pos);
        }
    }
}
