/*
 * Request body in which content is the given XML, format is always "ooxml", and dateFrom is the
 * date as yyyy-MM-dd text.
 */
using System;

namespace MiviVan.ObjectModel
{
    public class JalrelixRequest
    {
        public JalrelixRequest(string xml, DateTime datefrom)
        {
            content = xml;
            format = "ooxml";
            dateFrom = datefrom.ToString("yyyy-MM-dd");
        }

        public string format { get; set; }
        public string content { get; set; }
        public string dateFrom { get; set; }
    }
}
