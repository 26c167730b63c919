/*
 * Response fields for a request id and code, a creation date, access, refresh and id tokens, and a
 * state value, filled from JSON.
 */
using System;

namespace MiviVan.ObjectModel
{
    public class JalrelixResp
    {
        public string requestId { get; set; }
        public string code { get; set; }
        public DateTime createdDate { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string id_token { get; set; }
        public string State { get; set; }
    }
}
