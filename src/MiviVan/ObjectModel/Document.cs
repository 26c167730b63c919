/*
 * Represents one linked document, with its entries, dates, check result and status, and is filled
 * from JSON. EnrichVer copies a later check result onto an existing document and onto its entries
 * matched by Id, then recomputes the highlight colours. FillInfo matches each entry against the
 * hyperlink texts and hands it the shared Entries collection, which Entry needs before its
 * IsSelected setter can clear other selections. NextDoc and PrevDoc are set by DocListViewModel
 * and, like the other view-only properties, are excluded from JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using MiviVan.Utils;

namespace MiviVan.ObjectModel
{
    public class Document : INotifyPropertyChanged
    {
        private Brush _changedBorderBrush;
        private bool _isExpanded = false;
        private bool _isVerLinkSelected;

        public string Id { get; set; }
        public string Url { get; set; }
        public ObservableCollection<Entry> Entries { get; set; }
        public string Status { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpireDate { get; set; }
        public DateTime? EditDate { get; set; }
        public bool? Changed { get; set; }
        /// <summary>
        /// Entries must not be empty: Min over no elements throws. The document's position is that
        /// of its earliest entry.
        /// </summary>
        public int Pos { get { return Entries.Min(x=>x.Pos); } }

        /// <summary>
        /// True when a check result exists (either value) or the status carries a title;
        /// DocListViewModel.EffectiveAvailable relies on it.
        /// </summary>
        public bool AnyChanges
        {
            get
            {
                if(Changed.HasValue)
                    return true;
                if(StatusInfo?.title!=null)
                    return true;
                return false;
            }
        }
        public bool AnyUrls
        {
            get
            {
                if (StatusInfo?.urls != null && StatusInfo.urls.Count>0)
                    return true;
                return false;
            }
        }

        public Color ChangedForecolor { get; set; }
        public Color ChangedBackcolor { get; set; }

        /// <summary>
        /// Chooses colours by priority: Changed true, then Changed false, then status ACTIVE, then
        /// EXPIRED, otherwise the default pair. A check result always wins over the status type,
        /// and Changed false shares its pair with EXPIRED.
        /// </summary>
        public void SetChangedColors()
        {
            string forecolor = "#FFFFFF";
            string backcolor = "#000000";
            if(Changed==true)
            {
                forecolor = "#BC4B09";
                backcolor = "#FFF9F6";
            }
            else if(Changed==false)
            {
                forecolor = "#b10e1c";
                backcolor = "#FDF3F4";
            }
            else if(StatusInfo?.type == "ACTIVE")
            {
                forecolor = "#0C7A0C";
                backcolor = "#F1FAF1";
            }
            else if (StatusInfo?.type == "EXPIRED")
            {
                forecolor = "#b10e1c";
                backcolor = "#FDF3F4";
            }
            ChangedForecolor = (Color)ColorConverter.ConvertFromString(forecolor);
            ChangedBackcolor = (Color)ColorConverter.ConvertFromString(backcolor);
        }
        public long DocumentId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Titles longer than 50 characters become their first 44 plus "...", so a 60-character
        /// title shows as 47; a title of exactly 50 stays whole.
        /// </summary>
        [JsonIgnore]
        public string TitleCut
        {
            get
            {
                if (Title.Length > 50)
                {
                    return Title.Substring(0, 44) + "...";
                }
                return Title;
            }
        }

        /// <summary>
        /// Colours are recomputed only after both fields are copied, because SetChangedColors reads
        /// them. Entries of to with no Id match in from keep their earlier values, and extra
        /// entries in from are ignored.
        /// </summary>
        internal static void EnrichVer(Document to, Document from)
        {
            to.Changed = from.Changed;
            to.StatusInfo = from.StatusInfo;
            to.SetChangedColors();
            foreach (var entryTo in to.Entries)
            {
                var entryFrom = from.Entries.FirstOrDefault(x => x.Id == entryTo.Id);
                if (entryFrom != null)
                    Entry.EnrichVer(entryTo, entryFrom);
            }
        }

        public DocStatusInfo StatusInfo { get; set; }


        [JsonIgnore]
        public Document NextDoc { get; set; }
        [JsonIgnore]
        public Document PrevDoc { get; set; }
        /// <summary>
        /// The empty-name notification also refreshes IsCollapsed, which has no setter of its own.
        /// </summary>
        [JsonIgnore]
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("");
            }
        }
        [JsonIgnore]
        public bool IsCollapsed
        {
            get => !IsExpanded;
        }
        [JsonIgnore]
        public bool IsVerLinkSelected
        {
            get { return _isVerLinkSelected; }
            set
            {
                _isVerLinkSelected = value;
                OnPropertyChanged("");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Builds a caption from a link count and a fragment count, with word forms from
        /// LingvoUtils. The number taken from Id by GetNumb is looked up through GV.DocBag; when
        /// that gives 0 and there is exactly one entry, one link is shown instead. So 0 links with
        /// 1 entry shows 1 link, while 0 links with 2 entries stays 0.
        /// </summary>
        public string EntriesSummary
        {
            get
            {
                string numb = Id.GetNumb();
                int linkCount = GV.DocBag.GetLinkCount(numb);
                int count = Entries.Count;

                if(linkCount==0)
                {
                    if(count == 1)
                    {
                        linkCount = 1;
                    }
                }
                string linkWord = LingvoUtils.GenitiveSsylka(linkCount);
                string fragmentWord = LingvoUtils.GenitiveMasculine("фрагмент", count);
                return $"{linkCount} {linkWord} на {count} {fragmentWord}";
            }
        }

        /// <summary>
        /// Has to run before entries are selected, since SetParentCollection supplies the list that
        /// Entry.IsSelected walks.
        /// </summary>
        internal void FillInfo(List<HyperlinkInfo> linktexts)
        {
            foreach (var item in Entries)
            {
                item.SetText(linktexts);
                item.SetParentCollection(Entries);
            }
        }
    }
}
