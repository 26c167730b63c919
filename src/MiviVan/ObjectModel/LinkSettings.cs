/*
 * Server link settings that GetUserSettings turns into UserSettings.
 */
using System.Collections.Generic;

namespace MiviVan.ObjectModel
{
    public class LinkSettings
    {
        public LinksVersion linksVersion { get; set; }
        public List<string> featureFlags { get; set; }

        internal UserSettings GetUserSettings()
        {
            UserSettings set = new UserSettings();
            set.LinkVersionType = LinkVersionType.Commercial;
            // "base" maps to Base and "localDomain" to Local; any other type, including null,
            // stays Commercial. A non-blank baseUrl is kept as LinkVersionLocal.
            switch (linksVersion.type)
            {
                case "base":
                    set.LinkVersionType = LinkVersionType.Base;
                    break;
                case "localDomain":
                    set.LinkVersionType = LinkVersionType.Local;
                    break;
            }
            if (!string.IsNullOrWhiteSpace(linksVersion.baseUrl))
            {
                set.LinkVersionLocal = linksVersion.baseUrl;
            }
            return set;
        }
    }
}
