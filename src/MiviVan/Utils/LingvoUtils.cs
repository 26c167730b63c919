/*
 * Picks the Russian noun form that follows a number from the count's last two digits;
 * GenitiveMasculine builds the few and many forms by adding а and ов to the word.
 */
namespace MiviVan.Utils
{
    /// <summary>
    /// Форма слова после числа: 1 ссылка, 3 ссылки, 5 ссылок
    /// </summary>
    internal static class LingvoUtils
    {
        internal static string GenitiveSsylka(int count)
        {
            return ByCount(count, "ссылка", "ссылки", "ссылок");
        }

        internal static string GenitiveMasculine(string word, int count)
        {
            return ByCount(count, word, word + "а", word + "ов");
        }

        private static string ByCount(int count, string one, string few, string many)
        {
            int n100 = count % 100;
            int n10 = count % 10;
            // 21 gives one but 11 and 111 give many; 13 gives many even though n10 is 3; a
            // negative count leaves negative remainders, so it gets many.
            if (n10 == 1 && n100 != 11)
            {
                return one;
            }
            if (n10 >= 2 && n10 <= 4 && (n100 < 12 || n100 > 14))
            {
                return few;
            }
            return many;
        }
    }
}
