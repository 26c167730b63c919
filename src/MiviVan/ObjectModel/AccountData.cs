/*
 * Serializable account block carried inside Params, with address, session, skip flag and user id
 * fields.
 */
namespace MiviVan.ObjectModel
{
    public class AccountData
    {
        public string ip { get; set; }
        public string sid { get; set; }
        public bool skip { get; set; }
        public string uid { get; set; }
    }
}
