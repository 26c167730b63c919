/*
 * Params block of a response: account data, command data and a valid_before number.
 */
namespace MiviVan.ObjectModel
{
    public class Params
    {
        public AccountData account_data { get; set; }
        public CommandData command_data { get; set; }
        public int valid_before { get; set; }
    }
}
