using Microsoft.Office.Interop.Word;

namespace MiviVan
{
    public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Application Application;

        public ThisAddIn(Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
            InternalStartup();
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
