// Part of the plain stand-in for the add-in's web services: the catalogue of documents (catalogue.json)
// and the linking that the analysing and verification jobs do with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace MiviVan.StandIn
{
    public class CatalogueDocument
    {
        public string Numb { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpireDate { get; set; }
        public DateTime? EditDate { get; set; }
        public List<CatalogueEntry> Entries { get; set; }

        // the document's address in the base version, or in the local version at the user's address
        public string UrlAt(string local) => local == null ? "https://base.docs.example/" + Numb : local + "/#/document/" + Numb;
    }

    public class CatalogueEntry
    {
        public string Entry { get; set; }
        public string Title { get; set; }
        public List<string> Phrases { get; set; }

        [JsonIgnore]
        public CatalogueDocument Document { get; set; }

        public string Id => Document.Numb + "." + Entry;
        public string UrlAt(string local) => Document.UrlAt(local) + "/entry/" + Entry;
        public string LinkUrlAt(string local) => UrlAt(local) + "?uuid=" + Id;
    }

    public class SearchLink
    {
        public string Url { get; set; }
        public string Phrase { get; set; }
        public List<CatalogueEntry> Candidates { get; set; }
    }

    public class Catalogue
    {
        private static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private static readonly XNamespace Rels = "http://schemas.openxmlformats.org/package/2006/relationships";

        private readonly Dictionary<string, List<CatalogueEntry>> _phrases = new Dictionary<string, List<CatalogueEntry>>();

        public Catalogue()
        {
            using (var reader = new StreamReader(typeof(Catalogue).Assembly.GetManifestResourceStream("catalogue.json")))
            {
                Documents = JsonConvert.DeserializeObject<List<CatalogueDocument>>(reader.ReadToEnd());
            }
            foreach (var entry in Documents.SelectMany(d => d.Entries.Select(e => { e.Document = d; return e; })))
            {
                foreach (var phrase in entry.Phrases)
                {
                    if (!_phrases.ContainsKey(phrase))
                    {
                        _phrases[phrase] = new List<CatalogueEntry>();
                    }
                    _phrases[phrase].Add(entry);
                }
            }
        }

        public List<CatalogueDocument> Documents { get; }

        // search links made so far, by uuid
        public Dictionary<string, SearchLink> SearchLinks { get; } = new Dictionary<string, SearchLink>();

        /// <summary>
        /// The sent flat-OPC document with each phrase that names a catalogue document wrapped in a hyperlink
        /// to it (in the local version when local, the user's address, is given), and a phrase that names several
        /// wrapped in a search link.
        /// </summary>
        public string Link(string flatXml, string local)
        {
            var package = XDocument.Parse(flatXml);
            var rels = package.Root.Elements(Pkg + "part")
                .FirstOrDefault(p => (string)p.Attribute(Pkg + "name") == "/word/_rels/document.xml.rels")
                ?.Descendants(Rels + "Relationships").FirstOrDefault();
            if (rels == null)
            {
                rels = new XElement(Rels + "Relationships");
                package.Root.Add(new XElement(Pkg + "part",
                    new XAttribute(Pkg + "name", "/word/_rels/document.xml.rels"),
                    new XAttribute(Pkg + "contentType", "application/vnd.openxmlformats-package.relationships+xml"),
                    new XElement(Pkg + "xmlData", rels)));
            }
            var runs = package.Descendants(W + "body").Descendants(W + "r")
                .Where(r => !r.Ancestors(W + "hyperlink").Any() && r.Elements().All(e => e.Name == W + "rPr" || e.Name == W + "t"))
                .ToList();
            foreach (var run in runs)
            {
                LinkRun(run, rels, local);
            }
            return package.ToString(SaveOptions.DisableFormatting);
        }

        private void LinkRun(XElement run, XElement rels, string local)
        {
            string text = string.Concat(run.Elements(W + "t").Select(t => t.Value));
            var found = _phrases.Keys
                .Select(p => new { Phrase = p, Pos = text.IndexOf(p, StringComparison.Ordinal) })
                .Where(x => x.Pos >= 0)
                .OrderBy(x => x.Pos).ThenByDescending(x => x.Phrase.Length)
                .FirstOrDefault();
            if (found == null)
            {
                return;
            }
            var nodes = new List<XElement>();
            if (found.Pos > 0)
            {
                nodes.Add(Run(run, text.Substring(0, found.Pos)));
            }
            nodes.Add(new XElement(W + "hyperlink",
                new XAttribute(R + "id", AddRelationship(rels, Target(found.Phrase, local))),
                Run(run, found.Phrase)));
            string rest = text.Substring(found.Pos + found.Phrase.Length);
            XElement restRun = rest.Length > 0 ? Run(run, rest) : null;
            run.ReplaceWith(nodes, restRun);
            if (restRun != null)
            {
                LinkRun(restRun, rels, local);
            }
        }

        private string Target(string phrase, string local)
        {
            var candidates = _phrases[phrase];
            if (candidates.Count == 1)
            {
                return candidates[0].LinkUrlAt(local);
            }
            string uuid = Guid.NewGuid().ToString();
            var link = new SearchLink
            {
                Url = "https://ivo.jalrelix.ru/proxy/service/search?text=" + Uri.EscapeDataString(phrase) + "&uuid=" + uuid,
                Phrase = phrase,
                Candidates = candidates
            };
            lock (SearchLinks)
            {
                SearchLinks[uuid] = link;
            }
            return link.Url;
        }

        private static XElement Run(XElement template, string text)
        {
            return new XElement(W + "r", template.Element(W + "rPr"),
                new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text));
        }

        private static string AddRelationship(XElement rels, string target)
        {
            var ids = new HashSet<string>(rels.Elements().Select(x => (string)x.Attribute("Id")));
            int n = 1;
            while (ids.Contains("rIdL" + n))
            {
                n++;
            }
            rels.Add(new XElement(Rels + "Relationship", new XAttribute("Id", "rIdL" + n),
                new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink"),
                new XAttribute("Target", target), new XAttribute("TargetMode", "External")));
            return "rIdL" + n;
        }
    }
}
