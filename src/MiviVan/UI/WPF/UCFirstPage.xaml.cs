/*
 * Landing page of the side pane. On load, a non-null P.GetUserInfo() sends the pane straight to
 * the before-auth page. Otherwise the user can log in through JalrelixProc.Authorize, continue
 * without logging in, or open links in the default browser. Every route forward calls
 * _sidepane.ShowBeforeAuth.
 */
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.Utils;
using log4net;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MiviVan
{
    /// <summary>
    /// Логика взаимодействия для UCFirstPage.xaml
    /// </summary>
    public partial class UCFirstPage : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;
        private List<string> _folders = new List<string>();

        public UI.Sidepane _sidepane { get; set; }

        public UCFirstPage(UI.Sidepane sidepane)
        {
            InitializeComponent();
            imgUpperLogo.Source = ImageUtils.ConvertBitmap(Properties.Resources.jalrelix);
            // The dock is sized to the scroll viewer's height as it stands at construction time.
            dockMain.Height = scrollMain.Height;
            _sidepane = sidepane;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from the check is only logged, and the page stays shown.
                if (P.GetUserInfo() != null)
                    _sidepane.ShowBeforeAuth();
            }
            catch (Exception ex)
            {
                _logger.Error("FirstPage UserControl_Loaded", ex);
            }
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
            _sidepane.ShowBeforeAuth();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute opens the URI in the default browser, and Handled stops WPF from
            // navigating itself.
            Process.Start(new ProcessStartInfo { FileName = e.Uri.AbsoluteUri, UseShellExecute = true });
            e.Handled = true;
        }

        private void BtnGetTrialAccess_Click(object sender, RoutedEventArgs e)
        {
            // Opens the trial access form in the default browser.
            Process.Start(new ProcessStartInfo { FileName = "https://access.example/access_form?utm_source=addin_plug-in&utm_medium=landing&utm_campaign=lead-from-plugin#form", UseShellExecute = true });
            e.Handled = true;
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                JalrelixProc jalrelixProc = new JalrelixProc();
                // A non-null result moves to the before-auth page, and null leaves this page in
                // place; exceptions are shown to the user and logged.
                var authorized = await jalrelixProc.Authorize();
                if (authorized != null)
                {   
                    _sidepane.ShowBeforeAuth();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Ошибка при входе", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                _logger.Error("BtnLogin_Click", ex);
            }
        }
    }
}
