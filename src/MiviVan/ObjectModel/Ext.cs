/*
 * Wraps the Response that UserInfo.GetTariff walks through to reach the tariff.
 */
namespace MiviVan.ObjectModel
{
    public class Ext
    {
        public Response response { get; set; }
    }
}
