// Plain stand-in for Word's interop (Microsoft.Office.Interop.Word), written from the add-in's callers.
// Word itself can't be had here: the document is held as the flat-OPC package that WordOpenXML gives,
// and hyperlinks, their texts and offsets are computed from it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        private Document _activeDocument;

        public Document ActiveDocument
        {
            get { return _activeDocument; }
            set
            {
                _activeDocument = value;
                value.Application = this;
            }
        }

        public Range Selection { get; internal set; }
    }

    public class Document
    {
        internal static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        internal static readonly XNamespace Rels = "http://schemas.openxmlformats.org/package/2006/relationships";
        private const string HyperlinkType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";

        private readonly XDocument _package;

        private Document(string flatXml)
        {
            _package = XDocument.Parse(flatXml);
            if (RelationshipsOf(_package) == null)
            {
                _package.Root.Add(new XElement(Pkg + "part",
                    new XAttribute(Pkg + "name", "/word/_rels/document.xml.rels"),
                    new XAttribute(Pkg + "contentType", "application/vnd.openxmlformats-package.relationships+xml"),
                    new XElement(Pkg + "xmlData", new XElement(Rels + "Relationships"))));
            }
        }

        public static Document FromXml(string flatXml)
        {
            return new Document(flatXml);
        }

        public static Document Open(string path)
        {
            // Reads the file only as flat-OPC XML, unlike Word's Open, which also takes .docx and
            // other formats.
            return new Document(System.IO.File.ReadAllText(path));
        }

        internal Application Application { get; set; }

        internal XElement Body => _package.Descendants(W + "body").First();

        internal XElement Relationships => RelationshipsOf(_package);

        public Range Content => new Range(this, null);

        public Hyperlinks Hyperlinks => new Hyperlinks(Body.Descendants(W + "hyperlink").Select(h => new Hyperlink(this, h)).ToList());

        private static XElement RelationshipsOf(XDocument package)
        {
            return package.Root.Elements(Pkg + "part")
                .Where(p => (string)p.Attribute(Pkg + "name") == "/word/_rels/document.xml.rels")
                .Descendants(Rels + "Relationships").FirstOrDefault();
        }

        internal string GetTarget(string rId)
        {
            return TargetOf(Relationships, rId);
        }

        private static string TargetOf(XElement relationships, string rId)
        {
            return (string)relationships?.Elements().FirstOrDefault(x => (string)x.Attribute("Id") == rId)?.Attribute("Target");
        }

        // a new relationship for each target set, so that links that shared one keep theirs
        internal string AddHyperlinkTarget(string target)
        {
            var ids = new HashSet<string>(Relationships.Elements().Select(x => (string)x.Attribute("Id")));
            int n = 1;
            while (ids.Contains("rId" + n))
            {
                n++;
            }
            Relationships.Add(new XElement(Rels + "Relationship",
                new XAttribute("Id", "rId" + n), new XAttribute("Type", HyperlinkType),
                new XAttribute("Target", target), new XAttribute("TargetMode", "External")));
            return "rId" + n;
        }

        internal string GetWordOpenXml()
        {
            var copy = new XDocument(_package);
            var used = new HashSet<string>(copy.Descendants(W + "body").Descendants()
                .Select(x => (string)x.Attribute(R + "id")).Where(id => id != null));
            RelationshipsOf(copy).Elements()
                .Where(x => (string)x.Attribute("Type") == HyperlinkType && !used.Contains((string)x.Attribute("Id")))
                .Remove();
            return copy.ToString(SaveOptions.DisableFormatting);
        }

        internal void ClearBody()
        {
            Body.Elements().Where(x => x.Name != W + "sectPr").Remove();
        }

        // replaces the body by the body of the given flat-OPC package, its hyperlink targets carried over
        internal void InsertPackage(string flatXml)
        {
            var inserted = XDocument.Parse(flatXml);
            var content = inserted.Descendants(W + "body").First().Elements().Where(x => x.Name != W + "sectPr").ToList();
            var sourceRels = RelationshipsOf(inserted);
            foreach (var el in content.SelectMany(c => c.DescendantsAndSelf(W + "hyperlink")).Where(x => x.Attribute(R + "id") != null))
            {
                var rId = (string)el.Attribute(R + "id");
                var target = TargetOf(sourceRels, rId);
                if (target != null)
                {
                    el.SetAttributeValue(R + "id", AddHyperlinkTarget(target));
                }
            }
            ClearBody();
            var sectPr = Body.Element(W + "sectPr");
            if (sectPr != null)
            {
                sectPr.AddBeforeSelf(content);
            }
            else
            {
                Body.Add(content);
            }
        }

        // characters before the element in the body: texts, tabs and breaks, and one for each paragraph mark
        internal int OffsetOf(XElement target)
        {
            int pos = 0;
            var ancestors = new HashSet<XElement>(target.Ancestors());
            foreach (var el in Body.Descendants())
            {
                if (el == target)
                {
                    return pos;
                }
                if (el.Name == W + "t")
                {
                    pos += el.Value.Length;
                }
                else if (el.Name == W + "tab" || el.Name == W + "br" || (el.Name == W + "p" && !ancestors.Contains(el)))
                {
                    pos++;
                }
            }
            return pos;
        }
    }

    public class Range
    {
        private readonly Document _document;
        private readonly XElement _element;

        internal Range(Document document, XElement element)
        {
            _document = document;
            _element = element;
        }

        /// <summary>
        /// This is always the whole document's package, even for a hyperlink's range, unlike Word,
        /// where it covers only the range; hyperlink relationships no longer referenced in the body
        /// are left out.
        /// </summary>
        public string WordOpenXML => _document.GetWordOpenXml();

        public int Start => _element == null ? 0 : _document.OffsetOf(_element);

        public void Select()
        {
            _document.Application.Selection = this;
        }

        public void Delete()
        {
            // Empties the whole body except the section properties, whatever the range, unlike
            // Word, which deletes only the range's content.
            _document.ClearBody();
        }

        public void Delete(ref object unit, ref object count)
        {
            // Unit and count are ignored here, whereas Word uses them to choose how much to
            // delete.
            Delete();
        }

        public void InsertXML(string xml)
        {
            // Replaces the whole body with the package's body, unlike Word, which puts the XML in
            // place of this range only.
            _document.InsertPackage(xml);
        }

        public void InsertXML(string xml, ref object transform)
        {
            // The transform is ignored here, whereas Word applies it as an XSL transform before
            // inserting.
            InsertXML(xml);
        }
    }

    public class Hyperlinks : IEnumerable
    {
        private readonly List<Hyperlink> _items;

        internal Hyperlinks(List<Hyperlink> items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class Hyperlink
    {
        private readonly Document _document;
        private readonly XElement _element;

        internal Hyperlink(Document document, XElement element)
        {
            _document = document;
            _element = element;
        }

        private string Target => _document.GetTarget((string)_element.Attribute(Document.R + "id")) ?? "";

        // Word splits the address at '#': what follows is the SubAddress
        public string Address
        {
            get { return Target.Split('#')[0]; }
            set { _element.SetAttributeValue(Document.R + "id", _document.AddHyperlinkTarget(value)); }
        }

        public string SubAddress
        {
            get
            {
                var pos = Target.IndexOf('#');
                return pos >= 0 ? Target.Substring(pos + 1) : (string)_element.Attribute(Document.W + "anchor");
            }
        }

        public string TextToDisplay => string.Concat(_element.Descendants(Document.W + "t").Select(t => t.Value));

        public string ScreenTip
        {
            get { return (string)_element.Attribute(Document.W + "tooltip"); }
            set { _element.SetAttributeValue(Document.W + "tooltip", value); }
        }

        public Range Range => new Range(_document, _element);

        // the hyperlink goes, its text stays
        public void Delete()
        {
            _element.ReplaceWith(_element.Nodes());
        }
    }
}
