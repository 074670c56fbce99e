/*
 * Lists the keys that two settings sections must hold and checks a section for them. A check
 * passes only when every listed key is present, with any value, JSON null included, and extra keys
 * are ignored.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WakeOnLan
{
    public partial class SettingsJsonValidation
    {
        private static readonly string[] GridColumns = { "IpAddress", "Hostname", "MacAddress", "Domain", "Status", "Comment" };
        private static readonly string[] RestartShutdownKeys = { "Timeout", "Reason", "UseDifferentUser", "Username", "Password" };

        private static bool CheckDataGridColumns(JToken columns)
        {
            return GridColumns.All(column => columns[column] != null);
        }

        private static bool CheckRestartShutdown(JToken restartShutdown)
        {
            return RestartShutdownKeys.All(key => restartShutdown[key] != null);
        }
    }
}
