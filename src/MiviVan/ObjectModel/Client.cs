/*
 * Client record nested in CommandData; UserInfo.GetTariff reads its tariff, and only the value
 * "premium" selects the premium profile label.
 */
namespace MiviVan.ObjectModel
{
    public class Client
    {
        public int acc_value { get; set; }
        public bool club { get; set; }
        public string company { get; set; }
        public string email { get; set; }
        public string host { get; set; }
        public string id_cl { get; set; }
        public string tariff { get; set; }
        public string url { get; set; }
        public string username { get; set; }
        public int utc { get; set; }
    }
}
