/*
 * A side pane control that shows one WPF page at a time in a single ElementHost and passes itself
 * to each page so the pages can switch the view. Two hidden buttons save the document XML to a
 * fixed file and load it back.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Office.Interop.Word;

namespace MiviVan.UI
{
    public partial class Sidepane : UserControl
    {
        UCFirstPage _UCFirstPage;
        UCControlPanel _UCControlPanel;


        public Sidepane()
        {
            // This is a process-wide setting, applied before any page can send requests.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            this.InitializeComponent();

            elementHost1.Child = _UCFirstPage = new UCFirstPage(this);
        }

        private void ElementHost_ChildChanged(object sender, ChildChangedEventArgs e)
        {


        }

        private void BtnWriteTo_Click(object sender, EventArgs e)
        {
            string word = Globals.ThisAddIn.Application.ActiveDocument.Content.WordOpenXML;
            File.WriteAllText(@"D:\DEV\Jalrelix\xml\doc.xml", word);
        }


        private void BtnRead_Click(object sender, EventArgs e)
        {
            string xml = File.ReadAllText(@"D:\DEV\Jalrelix\xml\doc.xml");
            // The content is cleared first, so the inserted XML replaces the document instead of
            // being added to it.
            Globals.ThisAddIn.Application.ActiveDocument.Content.Delete();
            Globals.ThisAddIn.Application.ActiveDocument.Content.InsertXML(xml);
        }



        internal void ShowFirstPage()
        {
            elementHost1.Child = _UCFirstPage;
        }

        /// <summary>
        /// Creates the panel once and reuses it, resetting its selector to the first item each time
        /// it is shown.
        /// </summary>
        internal void ShowBeforeAuth()
        {
            if (_UCControlPanel == null)
            {
                _UCControlPanel = new UCControlPanel(this);
            }
            elementHost1.Child = _UCControlPanel;
            _UCControlPanel.cbControl.SelectedIndex = 0;
        }
    }
}
