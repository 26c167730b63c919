// Plain stand-in for the VSTO runtime (Microsoft.Office.Tools), written from the add-in's callers:
// what ThisAddIn needs to be started by a host and to add a custom task pane.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
        }

        public UserControl Control { get; }
        public string Title { get; }
        public bool Visible { get; set; }
    }

    public class CustomTaskPaneCollection : Collection<CustomTaskPane>
    {
        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            Add(pane);
            return pane;
        }
    }

    public abstract class AddInBase
    {
        public event EventHandler Startup;

        public CustomTaskPaneCollection CustomTaskPanes { get; } = new CustomTaskPaneCollection();

        // called by the host once the add-in is loaded
        public void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }
    }
}
