/*
 * User claims from a token, plus an ext block that holds the nested client data.
 */
using System.Collections.Generic;

namespace MiviVan.ObjectModel
{
    public class UserInfo
    {
        public List<string> aud { get; set; }
        public long auth_time { get; set; }
        public Ext ext { get; set; }
        public long iat { get; set; }
        public string iss { get; set; }
        public long rat { get; set; }
        public string sub { get; set; }

        internal string GetEmail()
        {
            return sub;
        }

        /// <summary>
        /// Walks ext, response, Params, command_data and client with null checks and returns null
        /// if any link is missing.
        /// </summary>
        internal string GetTariff()
        {
            return ext?.response?.Params?.command_data?.client?.tariff;
        }

        /// <summary>
        /// Only the tariff "premium" gets the premium label; any other value, including null, gets
        /// the authorized label.
        /// </summary>
        internal string GetProfileLevel()
        {
            if (GetTariff() == "premium")
                return "ЧекДок Премиум";
            else
                return "Авторизованный";
        }
    }
}
