/*
 * Holds the panel shown when a feature needs a higher access level. A constructor flag chooses
 * between the document-check wording and the link-refinement wording. The buttons either ask the
 * host for another panel through OnReceive or open a web page in the default browser.
 */
using MiviVan.ObjectModel;
using MiviVan.State;
using MiviVan.UI;
using log4net;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TaskPane = Microsoft.Office.Tools.CustomTaskPane;

namespace MiviVan
{
    public partial class cpLinkVerAnon : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read only in UserControl_Loaded to choose the texts.
        /// </summary>
        private bool _isCheckDoc;
        private DocBag _docBag;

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
        private List<string> _folders = new List<string>();
        public cpLinkVerAnon(Sidepane sidepane, bool isCheckDoc)
        {
            InitializeComponent();
            _isCheckDoc = isCheckDoc;
            _sidepane = sidepane;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag picks the title and the required-level description shown to the user.
            if (_isCheckDoc)
            {
                tbTitle.Text = "Проверка документов";
                tbLevelDescr.Text = "Доступно только для пользователей с уровнем «ЧекДок Премиум»";
            }
            else
            {
                tbTitle.Text = "Уточнение ссылок";
                tbLevelDescr.Text = "Доступно только для пользователей с уровнем «Авторизованный» или «ЧекДок Премиум»";
            }
        }

        private void BtnContinueWithoutAuth_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing does not remove the control itself; it only raises OpenControlPanel for
            // listeners.
            Receive(ProgramFunction.OpenControlPanel);
        }

        private void HlDetails_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The hyperlink's target is opened through the shell. Setting Handled keeps the
            // Hyperlink from trying to navigate on its own.
            Process.Start(new ProcessStartInfo { FileName = e.Uri.ToString(), UseShellExecute = true });
            e.Handled = true;
        }

        private void HlLevels_Click(object sender, RoutedEventArgs e)
        {
            Receive(ProgramFunction.OpenLevels);
        }

        private void DoTrialAccess_Click(object sender, RoutedEventArgs e)
        {
            // A fixed trial-access form address is opened in the default browser.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://service.example/access_form?utm_source=checkdoc_plug-in&utm_medium=landing&utm_campaign=lead-from-plugin#form",
                UseShellExecute = true
            });
            e.Handled = true;
        }
    }
}
