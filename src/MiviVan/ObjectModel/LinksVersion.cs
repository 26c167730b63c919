/*
 * Link version type and base URL, read by LinkSettings.GetUserSettings.
 */
namespace MiviVan.ObjectModel
{
    public class LinksVersion
    {
        public string type { get; set; }
        public string baseUrl { get; set; }
    }
}
