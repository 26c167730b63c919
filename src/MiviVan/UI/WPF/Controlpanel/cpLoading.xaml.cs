/*
 * Panel that only shows the text passed to its constructor in lblLoadingText. It declares the same
 * OnReceive event and Receive helper as the other panels, but nothing in this file raises it, and
 * its handlers are empty.
 */
using MiviVan.ObjectModel;
using log4net;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppD = Microsoft.Office.Interop.Word;
namespace MiviVan
{
    /// <summary>
    /// Interaction logic for cpLoading.xaml
    /// </summary>
    public partial class cpLoading : System.Windows.Controls.UserControl
    {
        public UI.Sidepane _sidepane { get; set; }
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        AppD.Application olApplication = Globals.ThisAddIn.Application;
        List<string> _folders = new List<string>();

        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        public event ReceiveHandler OnReceive;

        /// <summary>
        /// Invokes subscribers synchronously and does nothing when none are attached.
        /// </summary>
        private void Receive(ProgramFunction message)
        {
            if (OnReceive == null)
                return;

            ListenerEventArgs arg = new ListenerEventArgs(message);
            OnReceive(this, arg);
        }

        public cpLoading(UI.Sidepane sidepane, string loadingtext)
        {
            InitializeComponent();
            // Set after InitializeComponent, because the label exists only once the XAML has
            // loaded.
            lblLoadingText.Content = loadingtext;
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
           
        }
	}
}
