/*
 * Sends the active Word document for checking from a chosen start date and replaces the document
 * body with the markup the server returns. The click handler raises CheckDocsStart and, from
 * finally, CheckDocsFinish, so subscribers get the finish notice on every exit path, including
 * early returns and errors. In between, it posts the document's Open XML, parses the returned
 * content into a DocBag, fetches version data for the bag's uuids and merges it into GV.DocList.
 * The content and bags it produces are kept in GV fields that the other control panels read later.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.UI;
using log4net;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppD = Microsoft.Office.Interop.Word;
using Forms = System.Windows.Forms;
using Window = System.Windows.Window;

namespace MiviVan
{
    /// <summary>
    /// Interaction logic for cpCheckDocs.xaml
    /// </summary>
    public partial class cpCheckDocs : System.Windows.Controls.UserControl
    {
        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        /// <summary>
        /// Raised through Receive to tell the host which stage an operation has reached.
        /// </summary>
        public event ReceiveHandler OnReceive;

        /// <summary>
        /// Bag parsed from the last server response; the same object is also stored in
        /// GV.DocVerBag.
        /// </summary>
        private DocBag _docBag;
        /// <summary>
        /// Version data fetched for the uuids in _docBag and merged into GV.DocList.
        /// </summary>
        private DocList _verDocList;
        /// <summary>
        /// Wraps the message in ListenerEventArgs and calls subscribers synchronously; with no
        /// subscribers it returns without doing anything.
        /// </summary>
        private void Receive(ProgramFunction message)
        {
            if (OnReceive == null)
                return;

            ListenerEventArgs arg = new ListenerEventArgs(message);
            OnReceive(this, arg);
        }

        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));


        AppD.Application olApplication = Globals.ThisAddIn.Application;
        List<string> _folders = new List<string>();
        public UI.Sidepane _sidepane { get; set; }

        public cpCheckDocs(Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Makes the period toggles mutually exclusive by unchecking every other ToggleButton in
        /// wpToggleButtons; children that are not ToggleButtons fail the as-cast and are skipped.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var el in wpToggleButtons.Children)
            {
                var t = el as System.Windows.Controls.Primitives.ToggleButton;
                if (t != null && el!=sender)
                {
                    t.IsChecked = false;
                }
            }
        }

        private async void BtnOpenDocList_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                Receive(ProgramFunction.CheckDocsStart);
                // Pumps pending window messages so UI changes made by start subscribers can be
                // drawn before the long work begins.
                System.Windows.Forms.Application.DoEvents();
                AppD.Document doc = Globals.ThisAddIn.Application.ActiveDocument;
                // Kept so the original body can be reinserted if inserting the server markup
                // fails.
                string xmlTxt = doc.Content.WordOpenXML;
                ApiClient apiClient = new ApiClient();
                // Later checks override earlier ones, so a picked date wins over any toggle; for
                // example, with tb1Year checked and a date picked, the picked date is sent, and
                // with nothing chosen the default remains.
                var date = C.DefaultCheckDocsStartDate;
                if (tbHalfYear.IsChecked == true)
                    date = DateTime.Now.AddMonths(-6);
                if (tb1Year.IsChecked == true)
                    date = DateTime.Now.AddYears(-1);
                if (tb3Years.IsChecked == true)
                    date = DateTime.Now.AddYears(-3);
                if (datPik.SelectedDate != null)
                    date = datPik.SelectedDate.Value;
                var response = await apiClient.GetResult(xmlTxt,true,date);

                // Returning here leaves the document untouched, and finally still raises
                // CheckDocsFinish.
                if (!string.IsNullOrEmpty(response.Error))
                {
                    Forms.MessageBox.Show(response.Error, "Проверка документов", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(response.data?.content))
                {
                    Forms.MessageBox.Show("Ответ пустой", "Проверка документов", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
                    return;
                }

                // Stored so cpSummary and cpUnverLinksDeleted can parse the same content again.
                GV.DataContent = response.data.content;

                var jalrelixProcessor = new JalrelixProc();

                // Also published as GV.DocVerBag, which cpCheckDocsSummary reads when it loads.
                GV.DocVerBag=_docBag = jalrelixProcessor.Process(GV.DataContent);

                var uuids = _docBag.GetUuids();

                // response.id ties this version request to the check that produced the bag.
                _verDocList = await apiClient.GetVerDoc(uuids, response.id);
                // An existing list from an earlier check is kept, and GV.DocBag is left as it was;
                // only a missing list is fetched anew.
                bool newDocList = GV.DocList == null;    //ссылки проставлены в прошлом сеансе
                if (newDocList)
                {
                    GV.DocBag = _docBag;
                    GV.DocList = await apiClient.GetDocList(_docBag);
                }
                // Runs in both cases, so a reused list also gets this check's version data.
                DocList.EnrichVer(GV.DocList, _verDocList);    //обогащаем списокдокументов
//удаление и вставка
                var range=doc.Content;
				range.Delete();
				try
				{
					// If inserting fails, the original XML goes back into the cleared range and
					// the exception is rethrown to the general catch, which logs it and shows its
					// message.
					range.InsertXML(response.data.content);
				}
				catch
				{
					range.InsertXML(xmlTxt); //возвращаем исходный текст
					throw;
				}
                // Only a list fetched in this call gets FillInfo, and only after the new body is
                // in place.
                if (newDocList)
                {
                    GV.DocList.FillInfo();
                }
			}
			catch (JsonReaderException ex)
			{
				// Must precede the general catch; JSON parse failures get a fixed message instead
				// of ex.Message.
				_logger.Error(ex);
				Forms.MessageBox.Show("Не удалось обработать данные с сервера.",
					"Проверка документов. Ошибка при обработке", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				Forms.MessageBox.Show(ex.Message, "Проверка документов. Ошибка при обработке",
					Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Error);
			}
			finally
			{
				Receive(ProgramFunction.CheckDocsFinish);
			}
		}
	}
}
