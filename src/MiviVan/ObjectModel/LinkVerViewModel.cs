/*
 * Backs a WPF list of DocChoise items, filtered by their Text through a default collection view
 * and SearchText. It keeps a PropertyChanged handler on the items in DocList, adding and removing
 * handlers as the collection changes or is replaced. Any item change is raised again as a DocList
 * change, so bindings on DocList are re-evaluated. SelectedItem raises an empty-name notification,
 * which refreshes all bindings. FromBag fills a new model from a LinkVerBag in list order.
 */
using MiviVan.Utils;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

using static MiviVan.State.C;

namespace MiviVan.ObjectModel
{
    public class LinkVerViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<DocChoise> _documents;
        private DocChoise _selectedItem;
        private ICollectionView _filteredItems;
        private string _searchText;

        /// <summary>
        /// Assigning DocList here goes through its setter, so the new collection is subscribed
        /// before the view is built over it.
        /// </summary>
        public LinkVerViewModel()
        {
            DocList = new ObservableCollection<DocChoise>();
            FilteredItems = CollectionViewSource.GetDefaultView(DocList);
            FilteredItems.Filter = FilterByTitle;
            ViewDetailsCommand = new RelayCommand<DocChoise>(item =>
            {
                SelectedItem = item;
            });
        }

        public ObservableCollection<DocChoise> DocList
        {
            get => _documents;
            // Assigning the same instance does nothing; otherwise handlers move from the old
            // collection to the new one, so items of the old list stop raising DocList changes
            // here.
            set
            {
                if (_documents != value)
                {
                    if (_documents != null)
                    {
                        Unsubscribe(_documents);
                    }
                    _documents = value;
                    if (_documents != null)
                    {
                        Subscribe(_documents);
                    }
                    OnPropertyChanged(nameof(DocList));
                }
            }
        }
        private void Subscribe(ObservableCollection<DocChoise> docs)
        {
            docs.CollectionChanged += Documents_CollectionChanged;
            foreach (var doc in docs)
            {
                doc.PropertyChanged += Document_PropertyChanged;
            }
        }

        private void Unsubscribe(ObservableCollection<DocChoise> docs)
        {
            docs.CollectionChanged -= Documents_CollectionChanged;
            foreach (var doc in docs)
            {
                doc.PropertyChanged -= Document_PropertyChanged;
            }
        }

        /// <summary>
        /// Items added or removed later gain or lose the item handler, matching what Subscribe and
        /// Unsubscribe do for a whole collection.
        /// </summary>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DocChoise newDoc in e.NewItems)
                {
                    newDoc.PropertyChanged += Document_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (DocChoise oldDoc in e.OldItems)
                {
                    oldDoc.PropertyChanged -= Document_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Forwards a change to any property of any item as a DocList change.
        /// </summary>
        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(DocList));
        }

        public DocChoise SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("");
            }
        }

        public ICommand ViewDetailsCommand { get; }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// True when any item reports a selected link through AnyDocumentLinkSelected.
        /// </summary>
        public bool AnyChoiseSelected
        {
            get
            {
                return DocList.Any(x => x.AnyDocumentLinkSelected);
            }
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

        /// <summary>
        /// Items are added one at a time, so each Add raises CollectionChanged and attaches the
        /// item handler.
        /// </summary>
        internal static LinkVerViewModel FromBag(LinkVerBag linkVerBag)
        {
            LinkVerViewModel linkVerViewModel = new LinkVerViewModel();
            foreach (var item in linkVerBag.Items)
            {
                linkVerViewModel.DocList.Add(item);
            }
            return linkVerViewModel;
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                FilteredItems.Refresh();
            }
        }

        /// <summary>
        /// Same rules as the document list filter, but matching on DocChoise.Text: empty text or
        /// SearchPlaceholder shows every item, otherwise a case-insensitive substring match
        /// decides.
        /// </summary>
        private bool FilterByTitle(object obj)
        {
            if (obj is DocChoise doc)
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    return true;
                }
                if (SearchText == SearchPlaceholder)
                {
                    return true;
                }
                return doc.Text.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }
    }
}
