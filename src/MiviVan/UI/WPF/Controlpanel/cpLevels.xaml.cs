/*
 * Shows the account tiers one at a time, lets the user page between them and marks which tier the
 * signed-in user holds. Load sets both the browsed tier and the user's own tier from the user
 * info. Every later change to the browsed tier goes through Redraw, which recomputes the title,
 * buttons and feature images from that one field. Requests to leave the panel go out only as
 * ProgramFunction values raised through OnReceive.
 */
namespace MiviVan
{
    using MiviVan.Utils;
    using log4net;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for cpLevels.xaml
    /// </summary>
    public partial class cpLevels : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));

        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;

        public UI.Sidepane _sidepane { get; set; }
        public delegate void ReceiveHandler(object sender, ObjectModel.ListenerEventArgs e);
        public event ReceiveHandler OnReceive;
        private List<string> _folders = new List<string>();
        /// <summary>
        /// Tier currently shown on screen; Prev/Next change it, while _useraccountLevel keeps the
        /// user's actual tier so Redraw can compare the two.
        /// </summary>
        private ObjectModel.AccountLevel _accountLevel = ObjectModel.AccountLevel.Base;
        private ObjectModel.AccountLevel _useraccountLevel = ObjectModel.AccountLevel.Base;

        public cpLevels(UI.Sidepane sidepane)
        {
            InitializeComponent();
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without user info nothing is set and Redraw is not called, so the control keeps its
            // XAML layout and both fields stay Base.
            if (State.P.Userinfo != null)
            {
                // Any tariff other than "premium" maps to Authorized.
                if (State.P.Userinfo.GetTariff() == "premium")
                {
                    _accountLevel = ObjectModel.AccountLevel.Premium;
                }
                else
                {
                    _accountLevel = ObjectModel.AccountLevel.Authorized;
                }
                _useraccountLevel = _accountLevel;
                Redraw();
			}
		}

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            Receive(ObjectModel.ProgramFunction.OpenProfile);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Redraw hides btnNext on Premium and btnPrev on Base, so these handlers are reached
            // only away from those tiers.
            _accountLevel = _accountLevel.Next<ObjectModel.AccountLevel>();
            Redraw();
        }


        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            _accountLevel = _accountLevel.Prev<ObjectModel.AccountLevel>();

            Redraw();
        }

        private void Redraw()
        {
            tbTitle.Text = _accountLevel.Description();

            // The active marker shows only when the browsed tier equals the user's tier;
            // btnConnect is derived from it through Opposite.
            spBottomActiveIndicator.Visibility = _accountLevel == _useraccountLevel ? Visibility.Visible : Visibility.Collapsed;

            btnConnect.Visibility = spBottomActiveIndicator.Visibility.Opposite();

            btnPrev.Visibility = _accountLevel != ObjectModel.AccountLevel.Base ? Visibility.Visible : Visibility.Collapsed;
            btnNext.Visibility = _accountLevel != ObjectModel.AccountLevel.Premium ? Visibility.Visible : Visibility.Collapsed;

            // imgUtoch turns green on any tier other than Base, the other four only on Premium;
            // for example Authorized gives imgUtoch green and the rest red.
            imgUtoch.Source = _accountLevel == ObjectModel.AccountLevel.Base ? imgRed.Source : imgGreen.Source;
            imgConvert.Source = _accountLevel != ObjectModel.AccountLevel.Premium ? imgRed.Source : imgGreen.Source;
            imgInfoStatuse.Source = _accountLevel != ObjectModel.AccountLevel.Premium ? imgRed.Source : imgGreen.Source;
            imgProverka.Source = _accountLevel != ObjectModel.AccountLevel.Premium ? imgRed.Source : imgGreen.Source;
            imgVybVersii.Source = _accountLevel != ObjectModel.AccountLevel.Premium ? imgRed.Source : imgGreen.Source;
        }

        private void Receive(ObjectModel.ProgramFunction message)
        {
            // With no subscriber the message is dropped.
            if (OnReceive == null) return;
            var args = new ObjectModel.ListenerEventArgs(message);
            OnReceive(this, args);
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            string url = @"https://vendor.example/access_form?utm_source=plug-in&utm_medium=landing&utm_campaign=lead-from-plugin#form";
            // The browsed tier, not the user's, picks the page: Premium opens the premium page and
            // every other tier the access form; UseShellExecute hands the address to the system's
            // default handler, and Handled stops the click from bubbling further.
            if (_accountLevel == ObjectModel.AccountLevel.Premium)
            {
                url = @"https://vendor.example/premium";
            }
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
