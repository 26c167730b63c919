/*
 * Shows the documents that the active Word document links to, with counts of links, revoked and
 * changed documents, and lets the user jump to, step through and delete those hyperlinks. On load
 * the view model is built from GV.DocList. The document's OpenXML may be parsed again into
 * GV.DocBag, and the counters are filled from both. Each click handler reads its target Document
 * or Entry from the sender's Tag and passes it to WordUtils. Panel switches are requested through
 * the OnReceive event rather than done here.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.UI;
using MiviVan.Utils;
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaskPane = Microsoft.Office.Tools.CustomTaskPane;

namespace MiviVan
{
    public partial class cpDoclist : UserControl
    {
        public Sidepane _sidepane { get; set; }
        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);

        /// <summary>
        /// Listeners get the requested ProgramFunction wrapped in ListenerEventArgs; Receive raises
        /// nothing when no handler is attached.
        /// </summary>
        public event ReceiveHandler OnReceive;
        private void Receive(ProgramFunction message)
        {
            if (OnReceive != null)
            {
                var e = new ListenerEventArgs(message);
                OnReceive(this, e);
            }
        }

        readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;

        public cpDoclist(Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no document list there is nothing to bind, so the panel asks for
                // OpenControlPanel and returns before DataContext is set.
                if (GV.DocList == null)
                {
                    Receive(ProgramFunction.OpenControlPanel);
                    return;
                }
                else
                {
                    var dataContext = DocListViewModel.FromList(GV.DocList);
                    dataContext.IsLogged = P.IsLogged();
                    dataContext.IsPremium = P.IsPremium();
                    this.DataContext = dataContext;

                    var documentXML = Globals.ThisAddIn.Application.ActiveDocument.Content.WordOpenXML;
                    var proc = new JalrelixProc();
                    // The document is parsed again unless the link version is Local with a
                    // non-blank local path; only in that case is the existing GV.DocBag kept. For
                    // example, Local with an empty path still parses.
                    if (GV.UserSettings.LinkVersionType != LinkVersionType.Local
                            || (GV.UserSettings.LinkVersionType == LinkVersionType.Local
                                    && string.IsNullOrWhiteSpace(GV.UserSettings.LinkVersionLocal)))
                    {
                        GV.DocBag = proc.Process(documentXML);
                    }

                    // This distinct count is the denominator of every "x/y" counter below.
                    var totalDocCount = GV.DocBag.GetDistinct();
                    tbTotalDocCount.Text = totalDocCount.ToString();
                    tbTotalLinkCount.Text = GV.DocBag.GetLinkCount().ToString();
                    if (P.IsLogged())
                    {
                        var totalRevokedCount = dataContext.GetRevokedCount();
                        // When there are no documents the revoked count is forced to 0, so the
                        // label reads "0/0".
                        if (totalDocCount == 0)
                        {
                            totalRevokedCount = 0;
                        }
                        tbRevoked.Text = $"{totalRevokedCount}/{totalDocCount}";
                        var totalActualCount = totalDocCount - totalRevokedCount;
                        tbEffective.Text = $"{totalActualCount}/{totalDocCount}";
                        if (dataContext.CheckPassed)
                        {
                            tbEffectiveDocCount.Text = "Действуют без изменений";
                            var totalChangedCount = dataContext.GetChangedCount();
                            tbChanged.Text = $"{totalChangedCount}/{totalDocCount}";
                            tbEffective.Text = $"{(totalActualCount - totalChangedCount)}/{totalDocCount}";
                        }
                    }
                    // The placeholder is cleared by TxtSearch_GotFocus when the box gains focus.
                    txtSearch.Text = C.SearchPlaceholder;
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere above is only logged, so the panel can be left partly filled.
                _logger.Error("cpDocList loaded", ex);
            }
        }
        private void TxtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                // Only the exact placeholder is cleared, so text the user typed survives
                // refocusing.
                tb.Text = tb.Text == C.SearchPlaceholder ? "" : tb.Text;
            }
            catch (Exception ex)
            {
                _logger.Error("TxtSearch_GotFocus", ex);
            }
        }
        private void BtnShowFragments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag holds the Document. First() throws when Entries is empty, and
                // the catch logs that. The first hyperlink with the first entry's URL is selected.
                var doc = (Document)((System.Windows.Controls.Button)sender).Tag;
                WordUtils.SelectHyperlinkByUrl(doc.Entries.First().Url, 1);
            }
            catch (Exception ex)
            {
                _logger.Error("BtnShowFragments_Click", ex);
            }
        }

        private void BtnDeleteDocument_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling returns before anything in Word or the list is touched.
            if (System.Windows.MessageBox.Show("Удалить документ?", "Подтверждение действия", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            try
            {
                var doc = (Document)((System.Windows.Controls.Button)sender).Tag;
                // With null Entries a warning is shown and the document stays in the list.
                if (doc.Entries == null)
                {
                    System.Windows.Forms.MessageBox.Show("Ссылки не найдены", "Ссылки на документ", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }
                foreach (var entry in doc.Entries)
                {
                    // Each entry's URL is deleted with -1. The document leaves the bound list only
                    // after every deletion succeeds; a throw leaves it listed.
                    WordUtils.DeleteHyperlink(entry.Url, -1);
                }
                ((DocListViewModel)DataContext).DocList.Remove(doc);
            }
            catch (Exception ex)
            {
                _logger.Error("BtnDeleteDocument_Click", ex);
            }
        }

        private void entryMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Border's Tag holds the Entry, and its CurrentNum picks which occurrence of
                // the URL is selected.
                var entry = (Entry)((Border)sender).Tag;
                WordUtils.SelectHyperlinkByUrlAndText(entry.Url, null, entry.CurrentNum);
                entry.IsSelected = true;
            }
            catch (Exception ex)
            {
                _logger.Error("entryMouseDown", ex);
            }
        }

        private void BtnDeleteFragmentLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = (Button)sender;
                var entry = (Entry)btn.Tag;
                // Two buttons share this handler and are told apart by Name.
                // "btnDeleteAllFragmentLinks" deletes by URL with -1; any other button deletes by
                // URL and entry text.
                if (btn.Name == "btnDeleteAllFragmentLinks")
                {
                    WordUtils.DeleteHyperlink(entry.Url, -1);
                }
                else
                {
                    WordUtils.DeleteHyperlinkByText(entry.Url, entry.Text);
                }
                // The analytic event is sent only after a deletion call returns without throwing.
                var api = new ApiClient();
                api.SendAnalytic("LINK_DELETED");
            }
            catch (Exception ex)
            {
                _logger.Error("BtnDeleteFragmentLink_Click", ex);
            }
        }

        /// <summary>
        /// The Image's Tag holds the Entry, and stepping is left to Entry.IncreaseNum; the
        /// previous-entry handler below mirrors this with DecreaseNum.
        /// </summary>
        private void ImgNextEntry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var entry = (Entry)((Image)sender).Tag;
                entry.IncreaseNum();
            }
            catch (Exception ex)
            {
                _logger.Error("ImgNextEntry_MouseDown", ex);
            }
        }

        private void ImgPrevEntry_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var entry = (Entry)((Image)sender).Tag;
                entry.DecreaseNum();
            }
            catch (Exception ex)
            {
                _logger.Error("ImgPrevEntry_MouseDown", ex);
            }
        }

        private void SpChangedUrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The StackPanel's Tag is turned into a string and opened through the shell.
                // Marking the event handled stops ancestor mouse-down handlers from also running.
                Process.Start(new ProcessStartInfo { FileName = ((StackPanel)sender).Tag.ToString(), UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                _logger.Error("ImgPrevEntry_MouseDown", ex);
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
    }
}
