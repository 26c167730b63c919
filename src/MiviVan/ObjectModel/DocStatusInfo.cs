/*
 * Status block for a document or entry, read from JSON: a type, a title and a list of links. The
 * two computed colour strings are excluded from JSON; they give one hex colour pair when type is
 * exactly "ACTIVE" and another for any other value, including null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MiviVan.ObjectModel
{
    public class DocStatusInfo
    {
        public string type { get; set; }
        public string title { get; set; }
        public List<DocStatusUrl> urls { get; set; }

        [JsonIgnore]
        public string BackColor 
        { 
            get {
                if (type == "ACTIVE")
                    return "#E6F4EA";
                else
                    return "#FDF3F4";
            } 
        }

        [JsonIgnore]
        public string ForeColor
        {
            get
            {
                if (type == "ACTIVE")
                    return "#2E7D32";
                else
                    return "#C50F1F";
            }
        }
    }
}
