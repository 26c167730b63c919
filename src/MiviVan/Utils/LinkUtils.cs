using System;
using System.Collections.Generic;

namespace MiviVan.Utils
{
    internal static class LinkUtils
    {
        /// <summary>
        /// Убираем повторы ссылок, первая остаётся на своём месте
        /// </summary>
        internal static void RemoveDuplicateContexts(List<string> links)
        {
            var seen = new HashSet<string>();
            links.RemoveAll(link => !seen.Add(link));
        }

        /// <summary>
        /// Путь ссылки без схемы и адреса сервера (и без "/#" перед ним), чтобы сравнивать ссылки разных версий
        /// </summary>
        internal static string TrimUrl(string url)
        {
            int hostStart = url.IndexOf("://", StringComparison.Ordinal);
            int pathStart = hostStart < 0 ? -1 : url.IndexOf('/', hostStart + 3);
            if (pathStart < 0)
            {
                return url;
            }
            string path = url.Substring(pathStart);
            return path.StartsWith("/#/") ? path.Substring(2) : path;
        }
    }
}
