/*
 * Shows how many documents the last check covered and passes the open-list request on to the host.
 * On load it takes the bag that cpCheckDocs stored in GV.DocVerBag, writes its string form to a
 * fixed JSON file and shows the distinct count with a matching noun form. The button only raises
 * OpenDocListStart and then, from finally, OpenDocListFinish.
 */
using MiviVan.ObjectModel;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AppD = Microsoft.Office.Interop.Word;
using Forms = System.Windows.Forms;
namespace MiviVan
{ 
    /// <summary>
    /// Interaction logic for cpCheckDocsSummary.xaml
    /// </summary>
    public partial class cpCheckDocsSummary : System.Windows.Controls.UserControl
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

        public cpCheckDocsSummary(UI.Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Depends on GV.DocVerBag having been set by a completed check in cpCheckDocs.
            _docBag = GV.DocVerBag;
           
            File.WriteAllText("C:\\ProgramData\\Jalrelix\\DocVerBag.json", _docBag.GetString());

            var count = _docBag.GetDistinct();
            // The same count supplies both the number and the grammatical form of the noun chosen
            // by GenitiveMasculine.
            lblSummaryAdditional.Text = $"Проверено {count} {Utils.LingvoUtils.GenitiveMasculine("документ",count)}";
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnOpenDocList_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                Receive(ProgramFunction.OpenDocListStart);
                // Lets UI changes made by start subscribers be drawn before the finish notice
                // follows.
                System.Windows.Forms.Application.DoEvents();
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
