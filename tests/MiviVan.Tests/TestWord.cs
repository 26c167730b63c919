using System.IO;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;
using MiviVan.ObjectModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiviVan.Tests
{
    // Word's part in the tests: a document in the Word stand-in, the add-in constructed on it (not started).
    internal static class TestWord
    {
        internal static string Data(string name)
        {
            return File.ReadAllText(Path.Combine("Data", name));
        }

        internal static Document Open(string name)
        {
            // Every test starts from empty GV and default settings.
            GV.Clear();
            GV.UserSettings = new UserSettings();
            var application = new Application { ActiveDocument = Document.FromXml(Data(name)) };
            new ThisAddIn(application);
            return application.ActiveDocument;
        }
    }
}
