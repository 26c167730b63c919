/*
 * Pairs the Client record with an Error record inside Params.
 */
namespace MiviVan.ObjectModel
{
    public class CommandData
    {
        public Client client { get; set; }
        public Error error { get; set; }
    }
}
