/*
 * Side-pane panel shown after the link version was changed. It tells the user the new version and,
 * if the re-put checkbox is ticked, sends the active Word document to the ApiClient, replaces its
 * content with the returned XML, and rebuilds the shared DocBag and DocList in GV. The host learns
 * the outcome only through OnReceive, which carries a ProgramFunction such as OpenProfile,
 * PutLinksStart or PutLinksFinish.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.UI;
using MiviVan.Utils;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Forms;

using log4net;

using Application = Microsoft.Office.Interop.Word.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.Forms.MessageBox;
using Button = System.Windows.Controls.Button;
using System.Windows.Controls;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;

namespace MiviVan
{
    /// <summary>
    /// Interaction logic for cpLinkVersionConfirm.xaml
    /// </summary>
    public partial class cpLinkVersionConfirm : System.Windows.Controls.UserControl
    {
        public Sidepane _sidepane { get; set; }

        /// <summary>
        /// The host subscribes to learn which ProgramFunction to run next.
        /// </summary>
        public event ReceiveHandler OnReceive;

        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        private void Receive(ProgramFunction message)
        {
            // With no subscriber the message is dropped instead of invoking a null delegate.
            if (OnReceive == null)
                return;

            var e = new ListenerEventArgs(message);
            OnReceive(this, e);
        }

        #region Private properties
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        #endregion

        #region Private
        private Application olApplication = Globals.ThisAddIn.Application;
        private List<string> _folders = new List<string>();
        #endregion

        public cpLinkVersionConfirm(Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the saved LinkVersionType and its accusative text for the label.
                var version = UserSettings.Get().LinkVersionType.VersionTextAccusative();

                tbVersionChangedTo.Text = $"Версия ссылок была изменена на «{version}»";
            }
            catch (Exception ex)
            {
                _logger.Error("cpSummary UserControl_Loaded", ex);
            }
            finally
            {
            }
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Receive(ProgramFunction.OpenProfile);
        }

        private async void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so an indeterminate checkbox counts as unticked.
                if (cbReputLinks.IsChecked == true)
	            {
                    await PutLinks();
	            }
                else
	            {
                    Receive(ProgramFunction.OpenProfile);
	            }
            }
            catch (Exception ex)
            {
                // Errors from PutLinks, including a rethrown InsertXML failure, end here and are
                // logged and shown; PutLinksFinish is then not raised.
                _logger.Error(ex);
                _ = MessageBox.Show(ex.Message, "Ошибка при сохранении настроек", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private async System.Threading.Tasks.Task PutLinks()
        {
            // PutLinksStart goes out first, and DoEvents lets the message queue run before the
            // long Word and network work.
            Receive(ProgramFunction.PutLinksStart);
            System.Windows.Forms.Application.DoEvents();
            Document currentDocument = Globals.ThisAddIn.Application.ActiveDocument;
            string docData = currentDocument.Content.WordOpenXML;
            ApiClient apiClient = new ApiClient();
            var startCheckDate = C.DefaultCheckDocsStartDate;
            // The whole body is sent as Word Open XML together with C.DefaultCheckDocsStartDate.
            JalrelixResponse jalrelixResponse = await apiClient.GetResult(docData, false, startCheckDate);
            // A server error or empty content ends the method with a warning and no
            // PutLinksFinish, before the document or GV is touched.
            if (!string.IsNullOrEmpty(jalrelixResponse.Error))
            {
                System.Windows.Forms.MessageBox.Show(jalrelixResponse.Error, "Простановка ссылок заново", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrEmpty(jalrelixResponse.data?.content))
            {
                System.Windows.Forms.MessageBox.Show("Ответ пустой", "Простановка ссылок заново", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            GV.DataContent = jalrelixResponse.data.content;

            Range docRange = currentDocument.Content;
            object missing = Type.Missing;
            // The body is deleted and refilled from the returned XML; if insertion fails, the
            // original XML read above is put back before the exception is rethrown.
            docRange.Delete(ref missing, ref missing);
            try
            {
                docRange.InsertXML(jalrelixResponse.data.content, ref missing);
            }
            catch
            {
                docRange.InsertXML(docData, ref missing); //возвращаем исходный текст
                throw;
            }

            System.Windows.Forms.Application.DoEvents();
            JalrelixProc jalrelixProc = new JalrelixProc();
            // DocBag is parsed from the returned content, not from the document, and a JSON copy
            // is written to disk.
            GV.DocBag = jalrelixProc.Process(GV.DataContent);
            File.WriteAllText(@"C:\ProgramData\Jalrelix\DocBag.json", GV.DocBag.GetString());

            DocList docsListResponse = await apiClient.GetDocList(GV.DocBag);
            if (!string.IsNullOrEmpty(docsListResponse.Error))
            {
                MessageBox.Show(docsListResponse.Error, "Список документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            // The document already holds the new content here, so these early returns leave it
            // changed while GV.DocList keeps its previous value.
            if (docsListResponse?.Data == null)
            {
                MessageBox.Show("Ответ пустой", "Список документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            // The list is stored in GV only after FillInfo, and only then is PutLinksFinish
            // raised.
            docsListResponse.FillInfo();
            GV.DocList = docsListResponse;

            Receive(ProgramFunction.PutLinksFinish);

        }

    }
} // namespace MiviVan
