/*
 * Backs a WPF document list. FromList copies documents from a DocList into an observable
 * collection, then Arrange links each neighbouring pair through PrevDoc and NextDoc, so the Next
 * and Previous commands step along that chain instead of looking up indexes. A default collection
 * view over the collection is filtered by title, and setting SearchText re-runs the filter.
 * Selecting a document raises a change notification with an empty name, so bindings re-read every
 * property, including computed flags such as ExpiredAvailable and AnyChanged that are never raised
 * by name. IsLogged and IsPremium gate those flags and are plain properties that the caller sets.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using MiviVan.Utils;
using static MiviVan.State.C;

namespace MiviVan.ObjectModel
{
    public class DocListViewModel : INotifyPropertyChanged
    {
        private Document _selectedItem;
        private ICollectionView _filteredItems;
        private string _searchText;

        /// <summary>
        /// The view wraps the collection present at this moment, so assigning a new DocList later
        /// leaves FilteredItems and its filter on the first collection.
        /// </summary>
        public DocListViewModel()
        {
            DocList = new ObservableCollection<Document>();
            FilteredItems = CollectionViewSource.GetDefaultView(DocList);
            FilteredItems.Filter = FilterByTitle;
            ViewDetailsCommand = new RelayCommand<Document>(item =>
            {
                SelectedItem = item;
            });
            NextDocCommand = new RelayCommand<Document>(item =>
            {
                SelectedItem = GetNextDoc(item);
            });
            PrevDocCommand = new RelayCommand<Document>(item =>
            {
                SelectedItem = GetPrevDoc(item);
            });
            // Acts on SelectedItem rather than the command argument, so a document has to be
            // selected before this command runs.
            ExpandCommand = new RelayCommand<Document>(item =>
            {
                SelectedItem.IsExpanded = !SelectedItem.IsExpanded;
            });
        }

        /// <summary>
        /// Returns the previous document, or the same one at the head of the chain, so stepping
        /// back from the first item keeps it selected.
        /// </summary>
        private static Document GetPrevDoc(Document item)
        {
            if (item.PrevDoc != null)
                return item.PrevDoc;
            return item;
        }

        /// <summary>
        /// At the end of the chain returns the item itself; with three documents, Next on the third
        /// leaves the third selected.
        /// </summary>
        private static Document GetNextDoc(Document item)
        {
            if (item.NextDoc != null)
                return item.NextDoc;
            return item;
        }

        public ObservableCollection<Document> DocList { get; set; }
        public bool IsLogged { get; set; }
        public bool IsPremium { get; set; }
        /// <summary>
        /// Premium users always get this option, logged-in non-premium users get it only when at
        /// least one document has an expiry date, and users who are not logged in never get it.
        /// </summary>
        public bool ExpiredAvailable
        {
            get
            {
                if (!IsPremium)
                {
                    if (IsLogged)
                        return DocList.Any(x => x.ExpireDate.HasValue);
                    else
                        return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Same gating as ExpiredAvailable, but for non-premium logged-in users it depends on any
        /// document reporting AnyChanges.
        /// </summary>
        public bool EffectiveAvailable
        {
            get
            {
                if (!IsPremium)
                {
                    if (IsLogged)
                        return DocList.Any(x => x.AnyChanges);
                    else
                        return false;
                }
                else
                    return true;
            }
        }
        /// <summary>
        /// True once any document has a Changed value at all, true or false, meaning a check result
        /// has been merged in.
        /// </summary>
        public bool CheckPassed
        {
            get
            {
                return DocList.Any(x => x.Changed.HasValue);
            }
        }

        /// <summary>
        /// Unlike CheckPassed, counts only documents explicitly marked as changed; false and null
        /// both fail the test.
        /// </summary>
        public bool AnyChanged
        {
            get
            {
                return DocList.Any(x => x.Changed == true);
            }
        }
        public Document SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // An empty name tells WPF bindings that all properties changed, which is how the
                // computed flags above get refreshed.
                OnPropertyChanged("");
            }
        }

        public ICommand ViewDetailsCommand { get; }
        public ICommand NextDocCommand { get; }
        public ICommand PrevDocCommand { get; }
        public ICommand ExpandCommand { get; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Documents are added in source order, and that order is the one Arrange uses to build the
        /// chain.
        /// </summary>
        internal static DocListViewModel FromList(DocList docList)
        {
            var res = new DocListViewModel();
            foreach (Document doc in docList.Data)
            {
                res.DocList.Add(doc);
            }
            res.Arrange();
            return res;
        }

        /// <summary>
        /// Links consecutive documents, leaving the first without PrevDoc and the last without
        /// NextDoc. With A, B, C the loop skips A (i = 1), then sets B.PrevDoc = A and A.NextDoc =
        /// B, then C.PrevDoc = B and B.NextDoc = C.
        /// </summary>
        private void Arrange()
        {
            // With no documents there is nothing to link, and FirstOrDefault would give null.
            if (!DocList.Any())
                return;
            Document last = DocList.FirstOrDefault();
            int i = 0;
            foreach (var item in DocList)
            {
                i++;
                if (i > 1)
                {
                    item.PrevDoc = last;
                    last.NextDoc = item;
                    last = item;
                }
            }
        }

        internal int GetChangedCount()
        {
            return DocList.Where(x => x.Changed == true).Count();
        }

        /// <summary>
        /// Counts documents whose expiry date is earlier than the current local time; documents
        /// without a date are not counted.
        /// </summary>
        internal int GetRevokedCount()
        {
            if (DocList != null)
            {
                return DocList.Where(x => x.ExpireDate != null && x.ExpireDate < DateTime.Now).Count();
            }
            else
                return 0;
        }

        public ICollectionView FilteredItems
        {
            get { return _filteredItems; }
            set
            {
                _filteredItems = value;
                OnPropertyChanged(nameof(FilteredItems));
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Refresh re-applies FilterByTitle to every item in the view.
                FilteredItems.Refresh();
            }
        }

        /// <summary>
        /// Empty search text, or text equal to SearchPlaceholder, keeps every document; otherwise a
        /// case-insensitive substring match on Title decides. Items that are not Document are
        /// hidden.
        /// </summary>
        private bool FilterByTitle(object obj)
        {
            if (obj is Document doc)
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    return true;
                }
                if (SearchText == SearchPlaceholder)
                {
                    return true;
                }
                return doc.Title.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }
    }
}
