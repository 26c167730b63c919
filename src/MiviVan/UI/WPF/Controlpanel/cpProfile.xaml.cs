/*
 * Shows the profile panel: either a login prompt or the user's email and level, plus link-version
 * text that depends on a server setting. On load Adjust runs first and then
 * CheckVersionPremiumChoise is awaited. Each runs in its own try, so a drawing error does not skip
 * the settings check. The check fills _allowPremiumVersionChoise, which the version-choice click
 * later reads to decide which chooser to request. Login and logout go through JalrelixProc, and
 * afterwards the panel is redrawn or the sidepane is reset.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.State;
using MiviVan.UI;
using MiviVan.Utils;
using log4net;
using Microsoft.Office.Interop.Word;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using TaskPane = Microsoft.Office.Tools.CustomTaskPane;

namespace MiviVan
{
    public partial class cpProfile : UserControl
    {
        /// <summary>
        /// Stays false until CheckVersionPremiumChoise completes, so a click before then requests
        /// the regular version chooser.
        /// </summary>
        private bool _allowPremiumVersionChoise = false;
        public Sidepane _sidepane { get; set; }
        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);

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
        public cpProfile(Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        /// <summary>
        /// This is an async void handler, so every exception is caught here. A drawing error is
        /// shown to the user, while a settings error is only logged.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Adjust();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Ошибка при отрисовке профиля", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                _logger.Error("Ошибка при отрисовке профиля", ex);
            }
            try
            {
                await CheckVersionPremiumChoise();
            }
            catch(Exception ex)
            {
                _logger.Error("CheckVersionPremiumChoise", ex);
            }
        }


        private async System.Threading.Tasks.Task CheckVersionPremiumChoise()
        {
            // When P.IsLogged() is false the check stops here, leaving the flag false and the
            // version text unchanged.
            if(!P.IsLogged())
            {
                return;
            }
            var proc = new JalrelixProc();
            var result = await proc.GetSettings(false);
            // The flag is a plain substring test on the raw settings text for the quoted token
            // "LINK_SWITCHER"; the text is not parsed.
            _allowPremiumVersionChoise = result.Contains("\"LINK_SWITCHER\"");
            if (!_allowPremiumVersionChoise)
            {
                // Without the switcher the commercial version text is shown, whatever the saved
                // setting is.
                tbLinkVersionText.Text = Extensions.VersionText(LinkVersionType.Commercial);
            }
            else
            {
                var us = UserSettings.Get();
                tbLinkVersionText.Text = us.LinkVersionType.VersionText();
            }
        }
        /// <summary>
        /// Adjust swaps the login prompt and the user-info panel. The email, level, access block,
        /// login button and badge width change only in the logged-in branch, so they are not reset
        /// when logged out.
        /// </summary>
        private void Adjust()
        {
            var logged = P.IsLogged();
            spComeonLogin.Visibility = logged ? Visibility.Collapsed : Visibility.Visible;
            spUserinfo.Visibility = logged ? Visibility.Visible : Visibility.Collapsed;
            if (logged)
            {
                txtUserEmail.Text = P.Userinfo.GetEmail();
                tbProfileLevel.Text = P.Userinfo.GetProfileLevel();
                spConcernAccess.Visibility = Visibility.Collapsed;
                btnProfileLogin.Visibility = Visibility.Collapsed;
                borderProfileLevel.Width = 115;
            }
        }



        private void DockFeedback_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://service.example/premium/feedback", UseShellExecute = true });
            e.Handled = true;
        }

        private void HlTrialAccess_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = e.Uri.ToString(), UseShellExecute = true });
            e.Handled = true;
        }

        private async void BtnProfileLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                JalrelixProc proc = new JalrelixProc();
                // A non-null result moves the sidepane to its post-authorization view. Adjust runs
                // in either case, which redraws the prompt and info panels.
                var result = await proc.Authorize();
                if (result != null)
                {
                    _sidepane.ShowBeforeAuth();
                }
                Adjust();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Ошибка при входе", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                _logger.Error("BtnProfileLogin_Click", ex);
            }
        }

        private async void SpLogout_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                JalrelixProc proc = new JalrelixProc();
                // The server logout is awaited first. If it throws, P.Logout and the return to the
                // first page are skipped and the error is only logged.
                await proc.Logout();
                P.Logout();
                _sidepane.ShowFirstPage();
            }
            catch (Exception ex)
            {
                _logger.Error("SpLogout_MouseDown", ex);
            }
        }

        private void AboutSystem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://service.example/premium/about", UseShellExecute = true });
            e.Handled = true;
        }

        private void BrdLevel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Receive(ProgramFunction.OpenLevels);
        }

        private void BrdVersionChoise_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The flag set by CheckVersionPremiumChoise decides which version chooser listeners
            // are asked to open.
            if (_allowPremiumVersionChoise)
            {
                Receive(ProgramFunction.OpenVersionPremiumChoise);
            }
            else
            {
                Receive(ProgramFunction.OpenVersionChoise);
            }
        }
    }
}
