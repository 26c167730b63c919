/*
 * Small extension helpers for the UI: an enum value's DescriptionAttribute text, Russian labels
 * for the link version types in two grammatical cases, stepping to the next or previous enum
 * value, and flipping a WPF Visibility.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MiviVan.ObjectModel;

namespace MiviVan.Utils
{
    public static class Extensions
    {
        public static string Description(this Enum value)
        {
            var attribute = value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            // Without a DescriptionAttribute, the member name is shown.
            return attribute?.Description ?? value.ToString();
        }

        public static string VersionText(this LinkVersionType type)
        {
            switch (type)
            {
                case LinkVersionType.Base:
                    return "Базовая версия";
                case LinkVersionType.Local:
                    return "Локальная версия";
                // Any value other than Base and Local is labelled commercial.
                default:
                    return "Коммерческая версия";
            }
        }

        public static string VersionTextAccusative(this LinkVersionType type)
        {
            switch (type)
            {
                case LinkVersionType.Base:
                    return "Базовую версию";
                case LinkVersionType.Local:
                    return "Локальную версию";
                default:
                    return "Коммерческую версию";
            }
        }

        public static T Next<T>(this T value) where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            // GetValues orders members by value, and the index is clamped at the last one. For
            // values 0, 1, 2, Next of 2 stays 2. A value not in the list makes IndexOf return -1,
            // so it gives the first member.
            return values[Math.Min(Array.IndexOf(values, value) + 1, values.Length - 1)];
        }

        public static T Prev<T>(this T value) where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            // Clamped at 0, so Prev of the first value returns that value again.
            return values[Math.Max(Array.IndexOf(values, value) - 1, 0)];
        }

        public static Visibility Opposite(this Visibility visibility)
        {
            return visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
