namespace MiviVan.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("MiviVan.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static System.Drawing.Bitmap jalrelix => (System.Drawing.Bitmap)ResourceManager.GetObject("jalrelix", Culture);

        internal static System.Drawing.Bitmap logoWithWord => (System.Drawing.Bitmap)ResourceManager.GetObject("logoWithWord", Culture);
    }
}
