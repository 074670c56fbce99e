/*
 * Checks that Settings.json in the current working directory holds every expected section and key
 * by parsing it into a dynamic object and testing each member against null. The seven sections are
 * checked in a fixed order, and the first absent or failing one ends the check with false. The
 * grid column sections and the restart and shutdown sections are judged by helper methods whose
 * boolean results are passed straight through.
 */
using Newtonsoft.Json;
using System.IO;
using System.Windows;

namespace WakeOnLan
{
    public partial class SettingsJsonValidation
    {
        public static bool CheckIfSettingsJsonIsCorrect()
        {
            try
            {
                // The relative path resolves against the process's working directory, not the
                // executable's folder.
                dynamic settings = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText("Settings.json"));
                if (settings.GridColumnVisibility != null)
                {
                    if (!CheckDataGridColumns(settings.GridColumnVisibility)) return false;
                }
                else return false;
                if (settings.GridColumnSearch != null)
                {
                    if (!CheckDataGridColumns(settings.GridColumnSearch)) return false;
                }
                else return false;
                if (settings.General != null)
                {
                    dynamic general = settings.General;
                    // Only presence is tested, not type or range, so a PingSecond of "abc" still
                    // passes.
                    if (general.Language == null || general.StatusColored == null ||
                        general.OpenLastFile == null || general.LastFile == null ||
                        general.PingTimer == null || general.PingSecond == null ||
                        general.ResolveHostnameTimeout == null) return false;
                }
                else return false;
                if (settings.DeepScan != null)
                {
                    dynamic deepScan = settings.DeepScan;
                    if (deepScan.DontAskForDeepScan == null || deepScan.UseDeepScanOnly == null || deepScan.UseDifferentUser == null ||
                        deepScan.Username == null || deepScan.Password == null || deepScan.Domain == null) return false;
                }
                else return false;
                if (settings.WakeOnLan != null)
                {
                    dynamic wakeOnLan = settings.WakeOnLan;
                    if (wakeOnLan.Port == null || wakeOnLan.Mode == null) return false;
                }
                else return false;
                if (settings.Restart != null)
                {
                    if (!CheckRestartShutdown(settings.Restart)) return false;
                }
                else return false;
                if (settings.Shutdown != null)
                {
                    if (!CheckRestartShutdown(settings.Shutdown)) return false;
                }
                else return false;
                // Reached only when all seven sections passed their checks.
                return true;
            }
            catch
            {
                // Any exception, such as an unreadable file, malformed JSON or a failed dynamic
                // member access, yields false instead of propagating to the caller.
                return false;
            }
        }
    }
}
