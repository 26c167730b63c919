/*
 * Panel describing the version-choice feature, with links out to the levels panel, the profile and
 * external pages. Its only actions are navigation: Close and the levels link raise OpenProfile and
 * OpenLevels through OnReceive, while the details link and the trial button open web pages in the
 * system's default handler.
 */
namespace MiviVan
{
    using log4net;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for cpVersionChoise.xaml
    /// </summary>
    public partial class cpVersionChoise : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;

        public UI.Sidepane _sidepane { get; set; }
        public delegate void ReceiveHandler(object sender, ObjectModel.ListenerEventArgs e);
        public event ReceiveHandler OnReceive;
        private System.Collections.Generic.List<string> _folders = new System.Collections.Generic.List<string>();
        private ObjectModel.DocBag _docBag;

        public cpVersionChoise(UI.Sidepane sidepane)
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

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Receive(ObjectModel.ProgramFunction.OpenProfile);
        }

        private void HlDetails_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens whatever NavigateUri the XAML hyperlink carries, and Handled stops WPF from
            // trying to navigate to it itself.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
            e.Handled = true;
        }

        private void HlLevels_Click(object sender, RoutedEventArgs e)
        {
            Receive(ObjectModel.ProgramFunction.OpenLevels);
        }

        private void Receive(ObjectModel.ProgramFunction message)
        {
            // With no subscriber the navigation request is dropped.
            if (OnReceive == null) return;
            var args = new ObjectModel.ListenerEventArgs(message);
            OnReceive(this, args);
        }

        private void DoTrialAccess_Click(object sender, RoutedEventArgs e)
        {
            // Opens the access form whatever the user's tier; Handled stops the click from
            // bubbling further.
            Process.Start(new ProcessStartInfo(@"https://vendor.example/access_form") { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
