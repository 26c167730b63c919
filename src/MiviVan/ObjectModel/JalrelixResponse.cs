/*
 * Response with an id, two flags and a data block of format and content. Error is excluded from
 * JSON, so it is never read from or written to JSON.
 */
namespace MiviVan.ObjectModel
{
    public class JalrelixResponse
    {
        public int id { get; set; }
        public bool active { get; set; }
        public bool haserror { get; set; }
        public JalrelixData data { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string Error { get; set; }
    }
    public class JalrelixData
    {
        public string format { get; set; }
        public string content { get; set; }
    }
}
