/*
 * Loads and saves link version settings as JSON in a fixed file, and stores the loaded or saved
 * object in GV.UserSettings, which Entry.SameUrl reads. Rewrite parses a LinkSettings JSON string
 * and saves its converted form through Save. Each enum value carries Description text.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;

namespace MiviVan.ObjectModel
{
    public class UserSettings
    {
        private static string _file = @"C:\ProgramData\Jalrelix\UserSettings.json";

        public LinkVersionType LinkVersionType { get; set; }
        public string LinkVersionLocal { get; set; }

        /// <summary>
        /// When the file is missing, fresh defaults are returned and GV.UserSettings is left as it
        /// was.
        /// </summary>
        internal static UserSettings Get()
        {
            if (File.Exists(_file))
            {
                var resp = JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(_file));
                GV.UserSettings = resp;
                return resp;
            }
            else
            {
                return new UserSettings();
            }
        }

        /// <summary>
        /// GV.UserSettings is updated before the file is written, so it changes even if the write
        /// fails.
        /// </summary>
        internal static void Save(UserSettings userSettings)
        {
            GV.UserSettings = userSettings;
            var ser = JsonConvert.SerializeObject(userSettings);
            File.WriteAllText(_file, ser);
        }

        internal static void Rewrite(string resp)
        {
            var link = JsonConvert.DeserializeObject<LinkSettings>(resp);
            Save(link.GetUserSettings());
        }
    }
    public enum LinkVersionType
    {
        [Description("default")]
        Commercial,
        [Description("base")]
        Base,
        [Description("localDomain")]
        Local
    }

    public enum AccountLevel
    {
        [Description("Базовый")]
        Base = 1,
        [Description("Авторизованный")]
        Authorized = 2,
        [Description("ЧекДок Премиум")]
        Premium = 3
    }
}
