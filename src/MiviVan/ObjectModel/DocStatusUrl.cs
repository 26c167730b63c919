/*
 * One titled link inside DocStatusInfo.urls, the list Document.AnyUrls checks.
 */
namespace MiviVan.ObjectModel
{
    public class DocStatusUrl
    {
        public string url { get; set; }
        public string title { get; set; }
    }
}
