/*
 * Numbered error record carried in CommandData beside the client.
 */
namespace MiviVan.ObjectModel
{
    public class Error
    {
        public int number { get; set; }
    }
}
