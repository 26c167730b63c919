/*
 * One linked fragment inside a Document, carrying its URL, check result and the texts of every
 * hyperlink that points to it. SetText scans hyperlink data, collects matching texts in order and
 * keeps the first as Text. IncreaseNum and DecreaseNum then move CurrentNum through those texts
 * and raise notifications for Text and Descr. IsSelected keeps a single selection within the
 * parent collection given by SetParentCollection.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace MiviVan.ObjectModel
{
    public class Entry : INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        /// <summary>
        /// Matching hyperlink texts in the order SetText finds them; ChangeNum indexes it with
        /// CurrentNum - 1.
        /// </summary>
        List<string> Texts = new List<string>();
        public int EntryId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool? Changed { get; set; }
        public string Id { get; set; }
        public DocStatusInfo StatusInfo { get; set; }
        public string Text { get; set; }
        public int Pos { get; set; }
        /// <summary>
        /// Comes from GV.DocBag by Id, not from Texts, so the two counts can differ; ChangeNum
        /// guards against that.
        /// </summary>
        public int Count { get { return GV.DocBag.GetInnerLinkCount(Id); } }
        /// <summary>
        /// Shows the 1-based CurrentNum over Count, such as 2/5, followed by fixed text.
        /// </summary>
        public string Descr
        {
            get { return 
                    $"{CurrentNum}/{Count} упоминание фрагмента в тексте"; }
        }
        ObservableCollection<Entry> _parentCollection;
        public void SetParentCollection(ObservableCollection<Entry> parentCollection)
        {
            _parentCollection = parentCollection;
        }

        bool _isSelected;
        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The equality check skips repeated notifications and stops a sibling that is
                // already false from being processed again.
                if(_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    if (_isSelected)
                    {
                        foreach (var item in _parentCollection)
                        {
                            if (item != this && item.IsSelected)
                                item.IsSelected = false;
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private int _currentNum = 1;

        [JsonIgnore]
        public int CurrentNum { get => _currentNum; set => _currentNum = value; }

        internal static void EnrichVer(Entry to, Entry from)
        {
            to.Changed = from.Changed;
            to.StatusInfo = from.StatusInfo;
        }

        /// <summary>
        /// Text keeps the first match, while Pos ends at the Start of the last match because each
        /// match overwrites it. If no hyperlink matches, Text stays empty and a warning is logged.
        /// </summary>
        internal void SetText(List<HyperlinkInfo> linktexts)
        {
            foreach (var item in linktexts)
            {
                if (SameUrl(item.Address))
                {
                    Texts.Add(item.Text);
                    if(string.IsNullOrEmpty(Text))
                    {
                        Text = item.Text;
                    }
                    Pos = item.Start;
                }
            }
            if(string.IsNullOrEmpty(Text))
            {
                _logger.Warn($"Text not found for Url = {Url}");
            }
        }

        /// <summary>
        /// Tests in order: key with "/#/document/" collapsed to "/" starting with Url; equality
        /// after trimming trailing slashes; the part before "?" being equal; the part before
        /// "/entry/" being equal; and finally a trimmed Url contained in key. For example, Url
        /// ".../doc/5/" and key ".../doc/5" fail the first test but pass the second. A key judged
        /// entry-style by StringUtils.AnyEntry matches in the first, fourth and last tests only
        /// when Url itself contains "/entry/". An empty Url or key never matches.
        /// </summary>
        private bool SameUrl(string key)
        {
            if (string.IsNullOrEmpty(Url))
                return false;
            if (string.IsNullOrEmpty(key))
                return false;
            bool LinkKeyEntry = Utils.StringUtils.AnyEntry(key);
            if (key.Replace("/#/document/", "/").StartsWith(Url))
                if(!LinkKeyEntry || (LinkKeyEntry && Url.Contains("/entry/")))
                    return true;
            if (key.TrimEnd('/') == Url.TrimEnd('/'))
                return true;
            if (key.Contains("?"))
            {
                if (key.Split('?')[0].TrimEnd('/') == Url.TrimEnd('/'))
                    return true;
            }
            if (key.Contains("/entry/"))
            {
                if (key.Split(new[] { "/entry/" }, StringSplitOptions.RemoveEmptyEntries)[0].TrimEnd('/') == Url.TrimEnd('/'))
                    if (!LinkKeyEntry || (LinkKeyEntry && Url.Contains("/entry/")))
                        return true;
            }
            // When settings select the local link version and give a base URL, that base plus "/#"
            // is stripped from Url instead of using TrimUrl.
            string linkstart = Utils.LinkUtils.TrimUrl(Url);
            if (GV.UserSettings.LinkVersionType == LinkVersionType.Local && !string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal))
                linkstart = Url.Replace(GV.UserSettings.LinkVersionLocal + "/#", "");
            if (linkstart.Contains("/entry/"))
                linkstart = linkstart.TrimEnd('/');
            if (key.Contains(linkstart))
                if (LinkKeyEntry && !Url.Contains("/entry/"))
                    return false;
                else
                    return true;
            return false;
        }

        /// <summary>
        /// Clamped to Count: with Count 3, CurrentNum 3 stays 3 and Text is reassigned to the same
        /// entry.
        /// </summary>
        internal void IncreaseNum()
        {
            CurrentNum++;
            if (CurrentNum > Count)
            {
                CurrentNum = Count;
            }
            ChangeNum();
        }

        /// <summary>
        /// If Texts holds fewer items than CurrentNum, Text keeps its value, but both notifications
        /// still fire.
        /// </summary>
        private void ChangeNum()
        {
            if(Texts.Count>=CurrentNum)
                Text = Texts[CurrentNum - 1];
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(Descr));
        }

        /// <summary>
        /// Never goes below 1, which keeps the Texts index at 0 or above.
        /// </summary>
        internal void DecreaseNum()
        {
            CurrentNum--;
            if (CurrentNum < 1)
                CurrentNum = 1;
            ChangeNum();
        }
    }
}
