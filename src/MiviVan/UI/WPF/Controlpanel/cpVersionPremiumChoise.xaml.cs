/*
 * Side-pane panel for choosing the link version: Base, Commercial, or Local with an address. On
 * load it checks the radio button of the saved version and remembers that version as the start.
 * Every later choice goes through SetVersion, which enables Save only when the choice differs from
 * that start, while editing the address enables Save unconditionally. Save sends the choice to the
 * ApiClient, stores settings built from the controls, and raises VersionPremiumConfirm through
 * OnReceive.
 */
using MiviVan.ObjectModel;
using MiviVan.Processors;
using MiviVan.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using log4net;

using Application = Microsoft.Office.Interop.Word.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.Forms.MessageBox;
using Button = System.Windows.Controls.Button;
using System.Windows.Controls;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

namespace MiviVan
{
    /// <summary>
    /// Interaction logic for cpVersionPremiumChoise.xaml
    /// </summary>
    public partial class cpVersionPremiumChoise : System.Windows.Controls.UserControl
    {
        public Sidepane _sidepane { get; set; }
        public event ReceiveHandler OnReceive;

        public delegate void ReceiveHandler(object sender, ListenerEventArgs e);
        /// <summary>
        /// Forwards a ProgramFunction to the OnReceive subscriber, if there is one.
        /// </summary>
        private void Receive(ProgramFunction message)
        {
            if (OnReceive == null)
                return;

            var e = new ListenerEventArgs(message);
            OnReceive(this, e);
        }

        #region Private properties
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        /// <summary>
        /// Becomes true only after the saved settings are applied, so filling the address box
        /// during load does not enable Save.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Version saved when the panel loaded, compared with _selectedversion to decide whether
        /// Save is enabled.
        /// </summary>
        private LinkVersionType _startversion;
        private LinkVersionType _selectedversion;
        #endregion

        #region Private
        private Application olApplication = Globals.ThisAddIn.Application;
        private List<string> _folders = new List<string>();
        #endregion

        public cpVersionPremiumChoise(Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UserSettings userSettings = UserSettings.Get();
                ApplySettings(userSettings);
                // If ApplySettings throws, _loaded stays false and editing the address never
                // enables Save.
                _loaded = true;
            }
            catch (Exception ex)
            {
                _logger.Error("cpSummary UserControl_Loaded", ex);
            }
            finally
            {
            }
        }

        private void ApplySettings(UserSettings userSettings)
        {
            // The start version is stored before any radio button is checked, because a Checked
            // handler such as RbCommercialVersion_Checked, when it runs for the button checked
            // below, calls SetVersion, which compares against it; e.g. a saved Commercial checks
            // rbCommercialVersion, SetVersion(Commercial) sees no change, and Save stays gray.
            _startversion = userSettings.LinkVersionType;
            switch (userSettings.LinkVersionType)
            {
                case LinkVersionType.Base:
                    rbBaseVersion.IsChecked = true;
                    break;
                case LinkVersionType.Commercial:
                    rbCommercialVersion.IsChecked = true;
                    break;
                case LinkVersionType.Local:
                    rbLocalVersion.IsChecked = true;
                    break;
                // An unknown value checks no button.
                default:
                    break;
            }
            // An empty saved address leaves the box with whatever text it already has.
            if (!string.IsNullOrEmpty(userSettings.LinkVersionLocal))
            {
                txtLocalVersion.Text = userSettings.LinkVersionLocal;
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
                string localVersionText = txtLocalVersion.Text.Trim();
                // Local requires a non-blank address; for any other version an empty address is
                // sent to the server.
                if (_selectedversion == LinkVersionType.Local)
                {
                    if (string.IsNullOrWhiteSpace(localVersionText))
                    {
                        _ = MessageBox.Show("Не задан адрес для локальных ссылок", "Выбор версии ссылок", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                else
                {
                    localVersionText = "";
                }
                System.Windows.Forms.Application.DoEvents();
                ApiClient apiClient = new ApiClient();
                // The server is updated before the local settings are saved, so a failing call
                // leaves the saved settings unchanged and the error is shown below.
                await apiClient.SetLinkVersion(_selectedversion, localVersionText);

                // GetSettings reads the radio buttons, not _selectedversion, and keeps the trimmed
                // address even when the version is not Local.
                UserSettings.Save(GetSettings());

                Receive(ProgramFunction.VersionPremiumConfirm);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _ = MessageBox.Show(ex.Message, "Ошибка при сохранении настроек", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Builds settings from the controls; with no button checked it falls back to Base.
        /// </summary>
        private UserSettings GetSettings()
        {
            var settings = new UserSettings();
            settings.LinkVersionLocal = txtLocalVersion.Text.Trim();
            if (rbCommercialVersion.IsChecked == true)
                settings.LinkVersionType = LinkVersionType.Commercial;
            else if (rbLocalVersion.IsChecked == true)
                settings.LinkVersionType = LinkVersionType.Local;
            else
                settings.LinkVersionType = LinkVersionType.Base;
            return settings;
        }

        /// <summary>
        /// Clicking the border checks the radio button and sets the version directly; the radio
        /// button's own Checked handler may call SetVersion again with the same value, giving the
        /// same result.
        /// </summary>
        private void BrdCommercial_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbCommercialVersion.IsChecked = true;
            SetVersion(LinkVersionType.Commercial);
        }

        /// <summary>
        /// Records the choice and enables Save only when it differs from the start version,
        /// painting it blue (#0078D7) when enabled and gray otherwise; e.g. from a start of Base,
        /// choosing Local enables Save, and choosing Base again disables it.
        /// </summary>
        private void SetVersion(LinkVersionType selectedVersion)
        {
            _selectedversion = selectedVersion;
            btnSaveSettings.IsEnabled = _startversion != _selectedversion;
            if (btnSaveSettings.IsEnabled)
	        {
		        btnSaveSettings.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0078D7"));
	        }
            else
	        {
                btnSaveSettings.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Gray"));
	        }
        }

        private void BrdBase_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbBaseVersion.IsChecked = true;
            SetVersion(LinkVersionType.Base);
        }

        private void BrdLocal_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rbLocalVersion.IsChecked = true;
            SetVersion(LinkVersionType.Local);
        }

        private void RbCommercialVersion_Checked(object sender, RoutedEventArgs e)
        {
            SetVersion(LinkVersionType.Commercial);
        }

        private void RbBaseVersion_Checked(object sender, RoutedEventArgs e)
        {
            SetVersion(LinkVersionType.Base);
        }

        private void RbLocalVersion_Checked(object sender, RoutedEventArgs e)
        {
            SetVersion(LinkVersionType.Local);
        }

        private void TxtLocalVersion_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!_loaded)
                return;
            // Once loaded, any edit of the address enables Save, even when the selected version
            // equals the start version.
            btnSaveSettings.IsEnabled = true;
            if (btnSaveSettings.IsEnabled)
            {
                btnSaveSettings.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0078D7"));
            }
            else
            {
                btnSaveSettings.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Gray"));
            }
        }
    }

} // namespace MiviVan
