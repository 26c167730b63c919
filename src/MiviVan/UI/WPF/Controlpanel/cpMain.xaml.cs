/*
 * Main control-panel page that places links in the active Word document. The body's Open XML goes
 * to the API, and the body is replaced with the returned XML. A document bag is then built from
 * that XML, written to disk and used to fetch the referenced document list, with results kept on
 * GV. Progress goes to the host through OnReceive: PutLinksStart before the work and
 * PutLinksFinish from finally, whether the run succeeds, stops at a message box or throws. Other
 * buttons raise CheckDocsOpen or remove all hyperlinks after confirmation, and Redraw toggles the
 * access banner by premium status.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.Utils;
using log4net;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MiviVan
{
    /// <summary>
    /// Логика взаимодействия для cpMain.xaml
    /// </summary>
    public partial class cpMain : UserControl
    {
        /// <summary>
        /// The host subscribes to this to swap pages when a ProgramFunction message arrives.
        /// </summary>
        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        public event ReceiveHandler OnReceive;

        /// <summary>
        /// Wraps the message in ListenerEventArgs and raises OnReceive synchronously; with no
        /// subscriber the message is dropped.
        /// </summary>
        private void Receive(ProgramFunction message)
        {
            if (OnReceive == null)
                return;

            var args = new ListenerEventArgs(message);
            this.OnReceive(this, args);
        }

        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;
        private List<string> _folders = new List<string>();

        public UI.Sidepane _sidepane { get; set; }

        public cpMain(UI.Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings are read on every load, then the banner is refreshed.
            UserSettings.Get();
            Redraw();
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void BtnPutLinks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Receive(ProgramFunction.PutLinksStart);
                // Pumps pending messages so the host's loading page can render before the long
                // work runs on the UI thread.
                System.Windows.Forms.Application.DoEvents();

                Document act_doc = Globals.ThisAddIn.Application.ActiveDocument;
                // The original body XML is kept both to send and to restore the document if
                // inserting the reply fails.
                string strContent = act_doc.Content.WordOpenXML;

                ApiClient apiClient = new ApiClient();
                DateTime startDate = C.DefaultCheckDocsStartDate;
                var jalrelixResult = await apiClient.GetResult(strContent, false, startDate);

                // An API error or an empty reply stops the run before the document is touched;
                // finally still sends PutLinksFinish.
                if (!string.IsNullOrEmpty(jalrelixResult.Error))
                {
                    System.Windows.Forms.MessageBox.Show(jalrelixResult.Error, "Расстановка ссылок", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }

                if (string.IsNullOrEmpty(jalrelixResult.data?.content))
                {
                    System.Windows.Forms.MessageBox.Show("Ответ пустой", "Расстановка ссылок", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }

                GV.DataContent = jalrelixResult.data.content;

                Range curRange = act_doc.Content;
                // The whole body is deleted and the reply inserted into the same range. If
                // insertion throws, the original XML is put back and the exception is rethrown to
                // the outer handler, which logs it and shows its message.
                curRange.Delete();
                try
                {
                    curRange.InsertXML(jalrelixResult.data.content);
                }
                catch
                {
                    curRange.InsertXML(strContent); //возвращаем исходный текст
                    throw;
                }
                System.Windows.Forms.Application.DoEvents();

                JalrelixProc jalrelixProc = new JalrelixProc();
                // The bag is parsed from the reply kept on GV, saved as JSON to a fixed
                // ProgramData path, then sent to fetch the document list. A write failure, such as
                // a missing folder, lands in the outer handler.
                GV.DocBag = jalrelixProc.Process(GV.DataContent);
                File.WriteAllText(@"C:\ProgramData\Jalrelix\DocBag.json", GV.DocBag.GetString());
                DocList docList = await apiClient.GetDocList(GV.DocBag);

                // On a list error or null Data, GV.DocList keeps its previous value.
                if (!string.IsNullOrEmpty(docList.Error))
                {
                    System.Windows.Forms.MessageBox.Show(docList.Error, "Список документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }

                if (docList?.Data == null)
                {
                    System.Windows.Forms.MessageBox.Show("Ответ пустой", "Список документов", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }

                // FillInfo runs before the list is published on GV.DocList.
                docList.FillInfo();
                GV.DocList = docList;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Ошибка при обработке", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // Sent in every case, so the host always replaces the loading page with the
                // summary.
                Receive(ProgramFunction.PutLinksFinish);
            }
        }

        private void BtnCheckDocs_Click(object sender, RoutedEventArgs e)
        {
            Receive(ProgramFunction.CheckDocsOpen);
        }

        private void BtnDeleteAllLinks_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than OK leaves the links untouched.
            var res = MessageBox.Show("Пожалуйста, подтвердите удаление всех ссылок",
                "Подтверждение действия", MessageBoxButton.OKCancel, MessageBoxImage.Question);

            if (res != MessageBoxResult.OK)
                return;

            try
            {
                WordUtils.DeleteAllHyperlinks();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Ошибка при удалении всех ссылок", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        internal void Redraw()
        {
            // The access banner is hidden for premium users and shown to everyone else.
            brdDostup.Visibility = P.IsPremium() ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
