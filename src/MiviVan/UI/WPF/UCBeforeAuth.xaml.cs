/*
 * Page shown before authorization; the constructor loads the logo bitmap from resources into the
 * image through ImageUtils.ConvertBitmap, and the Loaded handler does nothing.
 */
using MiviVan.State;
using MiviVan.Utils;
using log4net;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MiviVan
{
    /// <summary>
    /// Логика взаимодействия для UCBeforeAuth.xaml
    /// </summary>
    public partial class UCBeforeAuth : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Logger));
        private Microsoft.Office.Interop.Word.Application olApplication = Globals.ThisAddIn.Application;
        private List<string> _folders = new List<string>();

        public System.Windows.Forms.UserControl FormsWindow { get; set; }

        public UCBeforeAuth()
        {
            InitializeComponent();
            // The resource bitmap must be converted into a WPF image source before the Image
            // control can show it.
            imgLogowithword.Source = ImageUtils.ConvertBitmap(Properties.Resources.logoWithWord);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
