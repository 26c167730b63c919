/*
 * Collects document-link addresses from a Word package and answers counting questions about them.
 * Callers set Hyperlinks and Relationships, then call Calc. Calc passes each relationship Target,
 * then each hyperlink address not already seen among those targets, to AddLink. AddLink keeps only
 * addresses that match the configured link hosts. GetNumb reduces a link to the first path segment
 * of its URI; GetNumbs, GetDistinct and GetLinkCount group links by that value. _distinct caches
 * the distinct count and AddLink resets it, and every result depends on the link settings at the
 * moment the method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MiviVan.State;
using MiviVan.Utils;
using log4net;

namespace MiviVan.ObjectModel
{
    public class DocBag
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// Accepted addresses in the order they were added; repeats are kept, so counts include
        /// every occurrence.
        /// </summary>
        private List<string> _links = new List<string>();
        /// <summary>
        /// Cached number of distinct first path segments; -1 means not yet computed, and AddLink
        /// sets it back to -1 whenever it stores a link.
        /// </summary>
        private int _distinct = -1;

        public List<XElement> Hyperlinks { get; internal set; }
        public List<XElement> Relationships { get; internal set; }

        internal void AddLink(string link)
        {
            if (IsJalrelixDocAddress(link))
            {
                _links.Add(link);
                _distinct = -1;
            }
        }

        /// <summary>
        /// By default a link is accepted if it contains one of two fixed host fragments. In Local
        /// mode with a non-blank LinkVersionLocal, a link without "/proxy/" is accepted only if it
        /// contains that local value instead, while proxy links still use the default test.
        /// </summary>
        private static bool IsJalrelixDocAddress(string link)
        {
            var res = link.Contains("base.docs.example") || link.Contains("d.docs.example");
            var settings = GV.UserSettings;
            if (settings.LinkVersionType == LinkVersionType.Local)
            {
                if (!string.IsNullOrWhiteSpace(settings.LinkVersionLocal) && !link.Contains("/proxy/"))
                {
                    res = link.Contains(GV.UserSettings.LinkVersionLocal);
                }
            }
            return res;
        }

        /// <summary>
        /// Runs GetNumbs once and reuses the count until AddLink stores another link.
        /// </summary>
        internal int GetDistinct()
        {
            if (_distinct >= 0)
            {
                return _distinct;
            }
            _distinct = GetNumbs().Count;
            return _distinct;
        }

        /// <summary>
        /// Links that fail to parse all share the one result GetNumb returns on error, so together
        /// they add at most one distinct entry.
        /// </summary>
        internal HashSet<string> GetNumbs()
        {
            var hset = new HashSet<string>();
            foreach (var s in _links)
            {
                hset.Add(GetNumb(s));
            }
            return hset;
        }

        /// <summary>
        /// Matches by suffix, unlike GetLinkCount, which compares the parsed first segment; e.g. id
        /// "42" also counts a link ending in "142".
        /// </summary>
        internal int GetInnerLinkCount(string id)
        {
            var cnt = 0;
            foreach (var item in _links)
            {
                if (item.EndsWith(id))
                {
                    cnt++;
                }
            }
            return cnt;
        }

        private string GetNumb(string link)
        {
            try
            {
                if (GV.UserSettings.LinkVersionType == LinkVersionType.Local && !string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal))
                {
                    link = link.Replace("/#/", "/"); //неправильный формат из VSTO
                }
                link = link.Replace("/document/", "/");
                var uri = new Uri(link);
                var parts = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    return "";
                }
                return parts[0];
            }
            catch (Exception ex)
            {
                _logger.Error("GetNumb", ex);
                return "";
            }
        }

        /// <summary>
        /// Re-parses every stored link on each call, so the cost grows with the link count.
        /// </summary>
        internal int GetLinkCount(string id)
        {
            var cnt = 0;
            foreach (var link in _links)
            {
                if (GetNumb(link) == id)
                {
                    cnt++;
                }
            }
            return cnt;
        }
        /// <summary>
        /// Builds a header line followed by one stored link per line, each ending in CRLF.
        /// </summary>
        internal string GetString()
        {
            var sb = new System.Text.StringBuilder(_links.Count * 20);
            sb.Append("Links:\r\n");
            foreach (var item in _links)
            {
                sb.Append(item + "\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first number counts every stored link, repeats included; the second is the distinct
        /// count from GetDistinct. LingvoUtils supplies the word form that agrees with each number.
        /// </summary>
        internal string SummaryText()
        {
            var cnt = GetDistinct();
            return String.Format("Проставлено {0} {1} на {2} {3}",
                _links.Count,
                LingvoUtils.GenitiveSsylka(_links.Count),
                cnt,
                LingvoUtils.GenitiveMasculine("документ", cnt));
        }

        /// <summary>
        /// Links without a uuid are skipped and duplicate values are merged; the list order is
        /// unspecified because it comes from a HashSet.
        /// </summary>
        internal List<string> GetUuids()
        {
            HashSet<string> hs = new HashSet<string>();
            foreach (var link in _links)
            {
                var uuid = GetUuid(link);
                if(!string.IsNullOrEmpty(uuid))
                {
                    hs.Add(uuid);
                }
            }
            return hs.ToList();
        }

        internal int GetLinkCount()
        {
            return _links.Count;
        }

        /// <summary>
        /// Returns the rest of the string after the first "?uuid=", up to the end, or null when the
        /// tag is absent.
        /// </summary>
        public static string GetUuid(string link)
        {
            var tag = "?uuid=";
            var pos = link.IndexOf(tag);
            if (pos == -1)
            {
                return null;
            }
            return link.Substring(pos + tag.Length);
        }

        /// <summary>
        /// Targets go into hset before the settings check, so a target that is skipped because it
        /// equals LinkVersionLocal still blocks an identical hyperlink address in the final loop.
        /// </summary>
        internal void Calc()
        {
            var hset = new HashSet<string>();
            var listrem = new List<XElement>();

            foreach (var item in Relationships.Elements())
            {
                if (!HyperlinkFound(item))
                {
                    listrem.Add(item);
                }
            }
            foreach (var item in listrem)
            {
                item.Remove();
            }
            foreach (var item in Relationships)
            {
                if (item != null)
                {
                    if (item.Attribute("Target") != null)
                    {
                        var str = item.Attribute("Target").Value;
                        hset.Add(str);
                        bool needadd = true;
                        var settings = GV.UserSettings;
                        if (settings.LinkVersionType == LinkVersionType.Local)
                        {
                            // In Local mode, a target equal to LinkVersionLocal once trailing
                            // slashes are ignored (e.g. "x/" and "x") is not stored.
                            if (!string.IsNullOrWhiteSpace(settings.LinkVersionLocal) 
                                && str.TrimEnd('/') == settings.LinkVersionLocal.TrimEnd('/'))
                            {
                                needadd = false;
                            }
                        }
                        if (needadd) AddLink(str);
                    }
                }
            }

            // Blank addresses and addresses already seen as relationship targets are skipped.
            // Added addresses are recorded in hset only in Local mode, so outside Local mode every
            // repeat of a hyperlink address is stored.
            foreach (var link in Hyperlinks)
            {
                var h = WordUtils.GetHyperlinkFromXelement(link);
                if (!string.IsNullOrWhiteSpace(h))
                {
                    if (!hset.Contains(h))
                    {
                        AddLink(h);
                        if (GV.UserSettings.LinkVersionType == LinkVersionType.Local)
                        {
                            hset.Add(h);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the relationship's Id with the r:id attribute, in the relationships namespace,
        /// of each hyperlink; a null element or a missing Id gives false.
        /// </summary>
        private bool HyperlinkFound(XElement link)
        {
            if (link == null)
            {
                return false;
            }
            var rid = link.Attribute("Id")?.Value;
            if (rid == null)
            {
                return false;
            }

            XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

            foreach (var hyperlink in Hyperlinks)
            {
                if (hyperlink.Attribute(r + "id").Value == rid)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
