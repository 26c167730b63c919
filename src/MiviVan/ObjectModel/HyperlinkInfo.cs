/*
 * Snapshot of a Word hyperlink: its address, the text shown and its start position in the document
 * range. FromHyperlink takes the address through the JalrelixLink extension. Entry.SetText matches
 * entries against these snapshots, and ListToText writes one "Start Address Text" line per item.
 */
using MiviVan.Utils;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MiviVan.ObjectModel
{
    public class HyperlinkInfo
    {
        public string Address { get; set; }
        public string Text { get; set; }
        public int Start { get; set; }

        internal static HyperlinkInfo FromHyperlink(Hyperlink link)
        {
            return new HyperlinkInfo() { Address = link.JalrelixLink(), Text = link.TextToDisplay, Start = link.Range.Start };
        }

        internal static string ListToText(List<HyperlinkInfo> linktexts)
        {
            var sb = new StringBuilder();
            foreach (var item in linktexts)
            {
                sb.Append(item.GetString() + Environment.NewLine);
            }
            return sb.ToString();
        }

        private string GetString()
        {
            return $"{Start} {Address} {Text}";
        }
    }
}
