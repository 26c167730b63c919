/*
 * Response wrapper in which JsonProperty maps the JSON key "params" to Params.
 */
using Newtonsoft.Json;

namespace MiviVan.ObjectModel
{
    public class Response
    {
        [JsonProperty("params")]
        public Params Params { get; set; }
        public int success { get; set; }
        public int version { get; set; }
    }
}
