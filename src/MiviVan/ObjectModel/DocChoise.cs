/*
 * Holds one choice among candidate documents and raises change notifications for the properties
 * derived from it. Setting Documents moves the CollectionChanged handler, and every item's
 * PropertyChanged handler, from the old collection to the new one. The collection handler then
 * keeps item subscriptions in step as items are added or removed. Any change on any item re-raises
 * notifications for Documents and the four selection properties, which all read the first document
 * whose IsVerLinkSelected is true.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MiviVan.ObjectModel
{
    public class DocChoise : INotifyPropertyChanged
    {
        private ObservableCollection<Document> _documents;

        public string Id { get; set; }
        public string Url { get; set; }
        public string Text { get; set; }

        public ObservableCollection<Document> Documents
        {
            get => _documents;
            set
            {
                // Assigning the same instance again does nothing, so handlers are never attached
                // twice to one collection.
                if (_documents != value)
                {
                    // Unsubscribe from old collection
                    if (_documents != null)
                        Unsubscribe(_documents);

                    _documents = value;

                    // Subscribe to new collection
                    if (_documents != null)
                        Subscribe(_documents);

                    OnPropertyChanged(nameof(Documents));
                }
            }
        }

        private void Subscribe(ObservableCollection<Document> docs)
        {
            docs.CollectionChanged += Documents_CollectionChanged;

            foreach (var doc in docs)
                doc.PropertyChanged += Document_PropertyChanged;
        }

        private void Unsubscribe(ObservableCollection<Document> docs)
        {
            docs.CollectionChanged -= Documents_CollectionChanged;

            foreach (var doc in docs)
                doc.PropertyChanged -= Document_PropertyChanged;
        }

        /// <summary>
        /// A replace action fills both lists, so the outgoing item is detached and the incoming one
        /// attached.
        /// </summary>
        private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Subscribe to new items
            if (e.NewItems != null)
            {
                foreach (Document d in e.NewItems)
                    d.PropertyChanged += Document_PropertyChanged;
            }

            // Unsubscribe removed items
            if (e.OldItems != null)
            {
                foreach (Document d in e.OldItems)
                    d.PropertyChanged -= Document_PropertyChanged;
            }
        }

        /// <summary>
        /// Raised for every property change on any document, whichever property changed.
        /// </summary>
        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When any document changes, notify UI
            OnPropertyChanged("Documents");
            OnPropertyChanged("AnyDocumentLinkSelected");
            OnPropertyChanged("SelectedDocumentTitle");
            OnPropertyChanged("SelectLinkButtonText");
            OnPropertyChanged("SelectedItem");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called without an argument, the caller's member name becomes the property name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]  string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Documents must be set before these properties are read; on a null collection, Any and
        /// FirstOrDefault throw ArgumentNullException.
        /// </summary>
        public bool AnyDocumentLinkSelected => Documents.Any(x => x.IsVerLinkSelected);
        /// <summary>
        /// Falls back to a fixed placeholder text when no document is selected or the selected
        /// document has a null Title.
        /// </summary>
        public string SelectedDocumentTitle => Documents.FirstOrDefault(x => x.IsVerLinkSelected)?.Title ?? "не выбрана";

        public string SelectLinkButtonText => AnyDocumentLinkSelected ? "Изменить выбор" : "Выбрать ссылку вручную";

        public Document SelectedItem => Documents.FirstOrDefault(x => x.IsVerLinkSelected);

    }
}
