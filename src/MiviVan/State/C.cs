using Microsoft.Office.Interop.Word;
using System;

namespace MiviVan.State
{
    public static class C
    {
        public static string SearchPlaceholder = "Искать";
        public static string SidepaneTitle = "Приложение ГАРАНТ";

        public static DateTime DefaultCheckDocsStartDate = new DateTime(2005, 8, 15);
    }
}
