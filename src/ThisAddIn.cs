/*
 * At startup the add-in makes sure its folder under ProgramData exists, then adds its side pane
 * and shows it; InternalStartup wires this handler.
 */
using System;
using System.IO;
using MiviVan.State;
using MiviVan.UI;

namespace MiviVan
{
    public partial class ThisAddIn
    {
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Directory.CreateDirectory("C:\\ProgramData\\Jalrelix");
            var taskPane = CustomTaskPanes.Add(new Sidepane(), C.SidepaneTitle);
            taskPane.Visible = true;
        }

        private void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
        }
    }
}
