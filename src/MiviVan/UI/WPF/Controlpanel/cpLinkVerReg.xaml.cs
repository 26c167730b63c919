/*
 * Lets the user review hyperlinks in the Word document that have suggested replacement versions,
 * pick replacements and apply them to the document. On load it fetches the link bag once into the
 * shared GV state, builds a LinkVerViewModel as DataContext and makes sure GV.DocBag exists. The
 * button handlers then edit hyperlinks through WordUtils and keep the view model, GV.DocList and
 * GV.DocBag in step. Whenever no links remain it raises JalrelixSearchHyperlinksDeleted through
 * OnReceive, and the document-list button brackets its work with OpenDocListStart and
 * OpenDocListFinish.
 */
namespace MiviVan
{
    using MiviVan.ObjectModel;
    using MiviVan.Processors;
    using MiviVan.State;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MiviVan.Utils;

    /// <summary>
    /// Interaction logic for cpLinkVerReg.xaml
    /// </summary>
    public partial class cpLinkVerReg : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;

        public UI.Sidepane _sidepane { get; set; }
        public delegate void ReceiveHandler(object sender, ObjectModel.ListenerEventArgs e);
        public event ReceiveHandler OnReceive;
        /// <summary>
        /// Copy of GV.DocBag taken on first load; BtnOpenDocListFromEntries sends it to the API, so
        /// it is null if loading stopped before that point.
        /// </summary>
        private ObjectModel.DocBag _docBag;

        public cpLinkVerReg(UI.Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void Receive(ObjectModel.ProgramFunction message)
        {
            if (OnReceive == null) return;
            var args = new ObjectModel.ListenerEventArgs(message);
            OnReceive(this, args);
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var proc = new JalrelixProc();
            try
            {
                // GV.LinkVerBag is cached across loads, so the API is called only while it is
                // null; a cached but empty bag is reported at once as no links left.
                if (GV.LinkVerBag == null)
                {
                   
                    var api = new ApiClient();
                    var uuids = proc.GetUuidLinks(GV.DataContent);

                    // ConfigureAwait(true) resumes on the UI thread, which the DataContext and
                    // TextBox assignments that follow require.
                    var res = await api.GetLinkVerBag(uuids).ConfigureAwait(true);
                    // A null reply logs a warning and leaves DataContext unset, so the next load
                    // sends the request again.
                    if (res == null)
                    {
                        _logger.Warn("cpLinkVerReg: Ответ пустой Уточнение ссылок");
                        return;
                    }
                    GV.LinkVerBag = res;
                }
                else
                {
                    if (GV.LinkVerBag.Items.Count == 0)
                    {
                        Receive(ObjectModel.ProgramFunction.JalrelixSearchHyperlinksDeleted);
                    }
                }
                // The view model is built only the first time, so a reloaded control keeps its
                // current list and selections.
                if (this.DataContext == null)
                {
                    var viewModel = LinkVerViewModel.FromBag(GV.LinkVerBag);
                    this.DataContext = viewModel;
                    txtSearch.Text = C.SearchPlaceholder;
                    if (GV.DocBag == null)
                    {
                        GV.DocBag = proc.Process(GV.DataContent);
                    }
                    _docBag = GV.DocBag;
                
                    // The ?. makes this false when DocList is null, so only an existing empty list
                    // raises the signal.
                    if (viewModel.DocList?.Count == 0)
                    {
                        Receive(ObjectModel.ProgramFunction.JalrelixSearchHyperlinksDeleted);
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures during load are only logged; the user sees no message.
                _logger.Error("cpLinkVerReg UserControl_Loaded", ex);
            }
        }


        private void TxtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var tb = (TextBox)sender;
                // Only the placeholder is cleared, so text the user typed survives refocusing.
                if (tb.Text == State.C.SearchPlaceholder)
                {
                    tb.Text = "";
                }
            }
            catch (Exception x) 
            {
                _logger.Error("TxtSearch_GotFocus", x);
            }
        }

        private void BtnShowFragments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
         
                // Each row's button carries its hyperlink URL in Tag.
                var btn = (Button)sender;
                WordUtils.SelectHyperlinkByUrl(btn.Tag.ToString(), 1);
             

            }
            catch (Exception x)
            {
                _logger.Error("BtnShowFragments_Click", x);
            }
        }

        private void BtnDeleteDocument_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = (Button)sender;
                var url = btn.Tag.ToString();
                WordUtils.DeleteHyperlink(url, 1);
            }
            catch (Exception x)
            {
                _logger.Error("LinkVerReg.BtnDeleteDocument_Click", x);
            }
        }

        private void entryMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The row's Border holds its Entry in Tag, and clicking it selects that entry's
                // hyperlink in the document.
                var item = (Entry)((Border)sender).Tag;

                WordUtils.SelectHyperlinkByUrl(item.Url, 1);
            }
            catch (Exception x)
            {
                _logger.Error("entryMouseDown", x);
            }
        }

        private async void BtnOpenDocListFromEntries_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Start is raised and DoEvents pumps pending messages so the side pane can react
                // before the await; the finally block raises Finish on every path, including early
                // returns and exceptions.
                Receive(ObjectModel.ProgramFunction.OpenDocListStart);
                System.Windows.Forms.Application.DoEvents();
                var api = new ApiClient();
                // The list is fetched only once and then cached in GV.DocList.
                if (GV.DocList == null)
                {
                    

                    var res = await api.GetDocList(_docBag).ConfigureAwait(true);
                    // A null reply passes this check and is caught by the Data check below.
                    if (!string.IsNullOrEmpty(res?.Error))
                    {
                        System.Windows.Forms.MessageBox.Show(res.Error, "Список документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        return;
                    }

                    if (res?.Data == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Ответ пустой", "Список документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        return;
                    }

                    // FillInfo runs before caching, so what GV.DocList holds has already had it
                    // applied.
                    res.FillInfo();
                    

                    GV.DocList = res;
                }
            
            }
            catch (Exception x)
            {
                _logger.Error(x);
                System.Windows.Forms.MessageBox.Show(x.Message, "Ошибка при открытии списка документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                Receive(ObjectModel.ProgramFunction.OpenDocListFinish);
            }
        }

        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = (LinkVerViewModel)this.DataContext;

                // Removes the search hyperlinks from the document first, then empties the list so
                // the panel matches, then tells the pane none remain.
                WordUtils.DeleteJalrelixSearchHyperlinks();
                vm.DocList.Clear();

                Receive(ObjectModel.ProgramFunction.JalrelixSearchHyperlinksDeleted);
            }
            catch (Exception x)
            {
                _logger.Error("ClearAll_Click", x);
                System.Windows.Forms.MessageBox.Show(x.Message, "Ошибка при очистке всех ссылок", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }

        private async void BtnConfirmChoise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = (LinkVerViewModel)this.DataContext;

                // The HashSet holds each choice once even when several of its documents are
                // selected, and removal waits until after the loop because the list cannot change
                // while it is enumerated.
                var toRemove = new HashSet<DocChoise>();
                var docIdsForUpd = new List<string>();
                foreach (var dc in vm.DocList)
                {
                    if (dc.AnyDocumentLinkSelected)
                    {
                        foreach (var d in dc.Documents)
                        {
                            if (d.IsVerLinkSelected)
                            {
                                var url = dc.Url;
                                var newUrl = d.Url;

                                // Each selected document replaces the hyperlink at the choice's
                                // URL with its own URL and title, and its Id is queued for the
                                // document-list update.
                                WordUtils.ReplaceHyperlink(url, newUrl, d.Title);
                                                    
                                toRemove.Add(dc);
                                docIdsForUpd.Add(d.Id);
                            }

                            // Selection is reset on every document of a choice that had any
                            // selection, whether or not that document was applied.
                            d.IsVerLinkSelected = false;
                        }
                    }
                
                }
                foreach (var item in toRemove)
                {
                    vm.DocList.Remove(item);
                }

                var api = new ApiClient();
                if (docIdsForUpd.Count > 0)
                {
                    // Replacement documents are fetched by Id, merged into the cached GV.DocList
                    // and re-sorted, and their URLs added to GV.DocBag so later document-list
                    // requests include them.
                    var docs = await api.GetDocList(docIdsForUpd).ConfigureAwait(true);
                    docs.FillInfo();
                    GV.DocList.Data.AddRange(docs.Data);
                    GV.DocList.Sort();
                    foreach(var d in docs.Data)
                    {
                        GV.DocBag.AddLink(d.Url);
                    }
                }


                // The analytic event is sent after every confirm, even when nothing was selected.
                api.SendAnalytic("LINK_CLARIFIED");

                if (vm.DocList.Count == 0)
                {
                    Receive(ObjectModel.ProgramFunction.JalrelixSearchHyperlinksDeleted);
                }
            }
            catch (Exception x)
            {
                _logger.Error("BtnConfirmChoise_Click", x);
                System.Windows.Forms.MessageBox.Show(x.Message, "Ошибка при подтверждении выбора", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
