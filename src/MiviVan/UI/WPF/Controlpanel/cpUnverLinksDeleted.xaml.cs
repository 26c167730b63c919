/*
 * Builds the document list when the user asks to open it, reusing a list that already exists. With
 * GV.DocList set, it only raises OpenDocListFinish. Otherwise it parses GV.DataContent into a new
 * DocBag stored in GV.DocBag, writes it to a JSON file, raises OpenDocListStart, fetches the list
 * from the server, fills its info and stores it in GV.DocList. OpenDocListFinish is raised from
 * finally on every path past the early check.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.UI;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppD = Microsoft.Office.Interop.Word;
using Forms = System.Windows.Forms;
namespace MiviVan
{
    /// <summary>
    /// Interaction logic for cpUnverLinksDeleted.xaml
    /// </summary>
    public partial class cpUnverLinksDeleted : System.Windows.Controls.UserControl
    {
        private DocBag _docBag;
        public UI.Sidepane _sidepane { get; set; }
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        AppD.Application olApplication = Globals.ThisAddIn.Application;
        List<string> _folders = new List<string>();

        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        public event ReceiveHandler OnReceive;

        private void Receive(ProgramFunction message)
        {
            if (OnReceive == null)
                return;

            ListenerEventArgs arg = new ListenerEventArgs(message);
            OnReceive(this, arg);
        }

        public cpUnverLinksDeleted(Sidepane sidepane)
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

        private async void BtnOpenDocList_Click(object sender, RoutedEventArgs e)
		{
            // A list built earlier is reused as is; subscribers get the finish notice without a
            // matching start.
            if (GV.DocList != null)
            {
                Receive(ProgramFunction.OpenDocListFinish);
                return;
            }
            try
            {
                JalrelixProc jalrelixProcessor = new JalrelixProc();
                // Replaces GV.DocBag with a fresh parse of the saved content.
                GV.DocBag = _docBag = jalrelixProcessor.Process(GV.DataContent);
                System.IO.File.WriteAllText("C:\\ProgramData\\Jalrelix\\DocBag.json", _docBag.GetString());

                // Raised only after parsing and the file write succeed, so a failure in those
                // steps produces a finish notice with no start.
                Receive(ProgramFunction.OpenDocListStart);
                System.Windows.Forms.Application.DoEvents();

                ApiClient apiClient = new ApiClient();
                DocList docList = await apiClient.GetDocList(_docBag);

                // A server error is checked first; a null docList passes this test and is caught
                // by the next check as an empty response.
                if (!string.IsNullOrEmpty(docList?.Error))
                {
                    Forms.MessageBox.Show(docList.Error, "Список документов", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
                    return;
                }

                if (docList?.Data == null)
                {
                    Forms.MessageBox.Show("Ответ пустой", "Список документов", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
                    return;
                }

                // GV.DocList is set only after FillInfo succeeds, so an error or empty response
                // leaves it null and the next click tries again.
                docList.FillInfo();
                GV.DocList = docList;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
				Forms.MessageBox.Show(ex.Message, "Ошибка при открытии списка документов", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Error);
			}
			finally
			{
				Receive(ProgramFunction.OpenDocListFinish);
			}
		}
	}
}
