// The one short example that does Word's part: opens a flat-XML Word document (its path on the command line)
// in the Word stand-in, creates and starts the add-in on it, and shows the side pane it added in a window.
using System;
using System.Linq;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace MiviVan.WordHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var word = new Word.Application { ActiveDocument = Word.Document.Open(args[0]) };
            var addIn = new ThisAddIn(word);
            addIn.OnStartup();

            var pane = addIn.CustomTaskPanes.First(p => p.Visible);
            var window = new Form { Text = pane.Title, Width = 360, Height = 800 };
            pane.Control.Dock = DockStyle.Fill;
            window.Controls.Add(pane.Control);
            Application.Run(window);
        }
    }
}
