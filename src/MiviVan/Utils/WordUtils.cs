/*
 * Finds hyperlinks in the active Word document by comparing their full addresses with a target
 * address, then selects, deletes or retargets the matches. SameJalrelixAddress holds the matching
 * rules and reads the link version settings through GV, so results depend on the user's local link
 * base. ActiveHyperlinks takes a list snapshot of the document's links before any change, and
 * JalrelixLink joins Address and SubAddress so comparisons see the whole address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;
using System.Xml.Linq;
using MiviVan.ObjectModel;
using log4net;

namespace MiviVan.Utils
{
    public static class WordUtils
    {

        /// <summary>
        /// Selects each match in document order and stops at the num-th; with fewer matches, the
        /// last one found stays selected and a warning is logged, so num 2 with one match selects
        /// that match and then warns.
        /// </summary>
        internal static void SelectHyperlinkByUrl(string targetUrl, int num = 1)
        {
            Hyperlinks hyperlinks = Globals.ThisAddIn.Application.ActiveDocument.Hyperlinks;
            int i = 0;
            foreach (Hyperlink hyperlink in hyperlinks)
            {
                if (SameJalrelixAddress(hyperlink.JalrelixLink(), targetUrl))
                {
                    i++;
                    hyperlink.Range.Select();
                    if (i == num)
                    {
                        return;
                    }
                }
            }

            _logger.Warn("2. Cсылка не найдена: " + targetUrl);
        }

        internal static void SelectHyperlinkByUrlAndText(string targetUrl, string text, int num = 1)
        {
            Hyperlinks hyperlinks = Globals.ThisAddIn.Application.ActiveDocument.Hyperlinks;
            int i = 0;
            foreach (Hyperlink hyperlink in hyperlinks)
            {
                if (SameJalrelixAddress(hyperlink.JalrelixLink(), targetUrl))
                {
                    // A null text accepts any display text.
                    if (hyperlink.TextToDisplay == text || text == null)
                    {
                        i++;
                        hyperlink.Range.Select();
                        if (i == num)
                        {
                            return;
                        }
                    }
                }
            }
            // Reached when fewer than num matches were found; it selects the first link whose full
            // address starts with the target, ignoring text and num.
            if (targetUrl.Length > 10) //совпадает хвост
            {
                foreach (Hyperlink hyperlink in hyperlinks)
                {
                    if (hyperlink.JalrelixLink().Length > 10)
                    {
                        if (hyperlink.JalrelixLink().StartsWith(targetUrl))
                        {
                            hyperlink.Range.Select();
                            return;
                        }
                    }
                }
            }

            _logger.Warn("1. Cсылка не найдена: " + targetUrl);
        }


        /// <summary>
        /// Tries a series of rules and returns true at the first that holds. Wherever the gate on
        /// anyentry appears, a link for which StringUtils.AnyEntry is true matches only targets
        /// that contain /entry/.
        /// </summary>
        private static bool SameJalrelixAddress(string url, string needle)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(needle))
            {
                return false;
            }

            bool anyentry = StringUtils.AnyEntry(url);

            // A target ending entry/1 checked against a link ending entry/12 passes this prefix
            // test but fails the entry comparison, because 1 and 12 differ.
            if (url.StartsWith(needle.TrimEnd(new[] { '/' })))
            {
                if (!anyentry || needle.Contains("/entry/"))
                {
                    string entry1 = GetEntry(needle);
                    string entry2 = GetEntry(url);
                    if (string.IsNullOrEmpty(entry1) || string.IsNullOrEmpty(entry2) || entry1 == entry2)
                    {
                        return true;
                    }
                }
            }
            // Rewrites the target so that the local base and the alternative document host form
            // become the standard base host; all later tests use the rewritten target.
            if (GV.UserSettings.LinkVersionType == LinkVersionType.Local && !string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal))
            {
                needle = needle.Replace(GV.UserSettings.LinkVersionLocal, "https://base.jalrelix.ru");
            }
            needle = needle.Replace("d.jalrelix.ru/document", "base.jalrelix.ru");
            if (url.StartsWith(needle))
            {
                if (!anyentry || needle.Contains("/entry/"))
                {
                    return true;
                }
            }

            // Lets links in the hash-routed form match once /#/document/ is collapsed to a single
            // slash.
            if (url.Replace("/#/document/", "/").StartsWith(needle))
            {
                if (!anyentry || needle.Contains("/entry/"))
                {
                    return true;
                }
            }

            if (needle.Contains("/document/"))
            {
                // отбросить entry от линка в таблице
                string trimmedlink = LinkUtils.TrimUrl(needle);
                // In local mode the local base with its /# is removed, leaving only the path for a
                // substring test.
                if (GV.UserSettings.LinkVersionType == LinkVersionType.Local && !string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal))
                {
                    trimmedlink = trimmedlink.Replace(GV.UserSettings.LinkVersionLocal + "/#", "");
                }

                if (url.Contains(trimmedlink))
                {
                    if (!anyentry || needle.Contains("/entry/"))
                    {
                        return true;
                    }
                }
            }

            if (needle.Contains("/entry/"))
            {
                if (url.Contains("?uuid="))
                {
                    string uuid = "notdetermined";
                    string[] parts = needle.Replace("https://", "").Split('/');
                    if (parts.Length >= 5)
                    {
                        uuid = parts[1] + "." + parts[3];
                    }
                    if (url.Split('=')[1] == uuid)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the segment right after the first "entry" segment, or empty when there is none
        /// or it comes last; for example, a/entry/7/x gives 7.
        /// </summary>
        private static string GetEntry(string needle)
        {
            string entry = "";
            string[] parts = needle.Split('/');
            bool takenext = false;
            foreach (var part in parts)
            {
                if (takenext)
                {
                    return part;
                }

                if (part == "entry")
                {
                    takenext = true;
                }
            }

            return entry;
        }

        internal static List<HyperlinkInfo> GetLinkTexts()
        {
            List<HyperlinkInfo> result = new List<HyperlinkInfo>();
            Hyperlinks hyperlinks = Globals.ThisAddIn.Application.ActiveDocument.Hyperlinks;
            foreach (Hyperlink hyperlink in hyperlinks)
            {
                result.Add(HyperlinkInfo.FromHyperlink(hyperlink));
            }
            return result;
        }

        /// <summary>
        /// Only the hyperlinks are removed; their text stays in the document.
        /// </summary>
        internal static void DeleteAllHyperlinks()
        {
            ActiveHyperlinks().ForEach(x => x.Delete());
            GV.Clear();
        }

        /// <summary>
        /// Удаляем num-ю ссылку на url, все такие ссылки при num = -1; текст остаётся
        /// </summary>
        internal static void DeleteHyperlink(string url, int num)
        {
            List<Hyperlink> found = FindHyperlinks(url);
            // With three matches, num 2 removes the second one, while 0 or 4 only logs a warning.
            if (num == -1)
            {
                found.ForEach(x => x.Delete());
            }
            else if (num >= 1 && num <= found.Count)
            {
                found[num - 1].Delete();
            }
            else
            {
                _logger.Warn("3. Cсылка не найдена: " + url);
            }
        }

        internal static void DeleteHyperlinkByText(string url, string text)
        {
            // Only the first match whose display text is exactly equal is removed.
            Hyperlink hyperlink = FindHyperlinks(url).FirstOrDefault(x => x.TextToDisplay == text);
            if (hyperlink == null)
            {
                _logger.Warn("4. Cсылка не найдена: " + url + " " + text);
                return;
            }
            hyperlink.Delete();
        }

        internal static void DeleteJalrelixSearchHyperlinks()
        {
            ActiveHyperlinks().Where(x => IsJalrelixSearchHyperlink(x.JalrelixLink())).ToList().ForEach(x => x.Delete());
        }

        /// <summary>
        /// Уточнение ссылки: поисковая ссылка url становится ссылкой на выбранный документ
        /// </summary>
        internal static void ReplaceHyperlink(string url, string newUrl, string title)
        {
            // The match list is built before any change, and every match gets the new address and
            // tooltip.
            foreach (Hyperlink hyperlink in FindHyperlinks(url))
            {
                hyperlink.Address = newUrl;
                hyperlink.ScreenTip = title;
            }
        }

        /// <summary>
        /// Matches keep the order of the document's collection, which the num arguments above rely
        /// on.
        /// </summary>
        private static List<Hyperlink> FindHyperlinks(string url)
        {
            return ActiveHyperlinks().Where(x => SameJalrelixAddress(x.JalrelixLink(), url)).ToList();
        }

        // список, а не коллекция Word: удаление ссылок не сдвигает перебор
        private static List<Hyperlink> ActiveHyperlinks()
        {
            return Globals.ThisAddIn.Application.ActiveDocument.Hyperlinks.Cast<Hyperlink>().ToList();
        }

        /// <summary>
        /// Полный адрес ссылки: Word отделяет часть после "#" в SubAddress
        /// </summary>
        internal static string JalrelixLink(this Hyperlink hyperlink)
        {
            // For example, Address h/x with SubAddress p gives h/x#p.
            if (string.IsNullOrEmpty(hyperlink.SubAddress))
            {
                return hyperlink.Address;
            }
            return hyperlink.Address + "#" + hyperlink.SubAddress;
        }

        /// <summary>
        /// Also true in local link mode, with a local base set, for that base followed by the proxy
        /// search path.
        /// </summary>
        private static bool IsJalrelixSearchHyperlink(string address)
        {
            bool result = address.StartsWith("https://ivo.jalrelix.ru/proxy/service/search?") ||
                address.StartsWith("https://internet.jalrelix.ru/proxy/service/search?");
            if (result)
            {
                return result;
            }

            if (GV.UserSettings.LinkVersionType == LinkVersionType.Local && !string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal))
            {
                result = address.StartsWith($"{GV.UserSettings.LinkVersionLocal}/proxy/service/search?");
            }

            return result;
        }

        /// <summary>
        /// With an r:id, the address comes from the first document link whose display text equals
        /// the element's joined w:t text, so links that share text all resolve to that first link,
        /// and SubAddress is appended only in local mode. Without an r:id it returns #anchor, or
        /// null when there is no anchor.
        /// </summary>
        public static string GetHyperlinkFromXelement(XElement hyperlink)
        {
            Document thisDocument = Globals.ThisAddIn.Application.ActiveDocument;
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

            string rId = (string)hyperlink.Attribute(r + "id");
            string address = null;

            if (!string.IsNullOrEmpty(rId))
            {
                // Get hyperlink display text
                string displayText = string.Concat(hyperlink.Descendants(w + "t").Select(t => (string)t));

                // Find the hyperlink via Hyperlinks collection by matching text
                Hyperlink link = thisDocument.Hyperlinks
                    .Cast<Hyperlink>()
                    .FirstOrDefault(h => h.TextToDisplay == displayText);

                // Null when no document link has that text.
                address = link?.Address;

                if (GV.UserSettings.LinkVersionType == LinkVersionType.Local && !string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal))
                {
                    if (!string.IsNullOrWhiteSpace(link?.SubAddress))
                    {
                        address = address + "#" + link.SubAddress;
                    }
                }
            }
            else
            {
                // fallback if it’s an internal anchor
                string anchor = (string)hyperlink.Attribute(w + "anchor");
                address = !string.IsNullOrEmpty(anchor) ? "#" + anchor : null;
            }

            return address;
        }


        private static readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

    }
}
