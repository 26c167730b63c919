/*
 * Holds fixed interface text, the default start date for document checks and three service base
 * addresses. Each address property calls Setting on every read, so an environment variable, when
 * set, replaces the built-in default.
 */
using Microsoft.Office.Interop.Word;
using System;

namespace MiviVan.State
{
    public static class C
    {
        public static string SearchPlaceholder = "Искать";
        public static string SidepaneTitle = "Приложение ГАРАНТ";

        public static DateTime DefaultCheckDocsStartDate = new DateTime(2005, 8, 15);

        // адреса сервисов; переменная окружения подменяет адрес по умолчанию (например, заглушкой на 127.0.0.1)
        public static string ApiUrl => Setting("MIVIVAN_API_URL", "https://checkdoc-plugin.jalrelix.ru/api");
        public static string PluginUrl => Setting("MIVIVAN_PLUGIN_URL", "https://plugin.example");
        public static string AuthUrl => Setting("MIVIVAN_AUTH_URL", "https://auth.example");

        private static string Setting(string name, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(name) ?? defaultValue;
        }
    }
}
