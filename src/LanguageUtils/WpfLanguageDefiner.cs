/*
 * Reads the interface language from the General.Language entry of Settings.json and applies it as
 * the culture of the calling thread and the default UI culture for threads created later. A single
 * lazily created instance serves every caller, and SetCurrentLanguage is its only public entry
 * point, taking its culture name from ReadLanguage.
 */
using System.Globalization;
using System.Threading;
using System;
using System.IO;
using Newtonsoft.Json;

namespace WakeOnLan.LanguageUtils
{
    public class WpfLanguageDefiner
    {
        /// <summary>
        /// Passing true makes the Lazy thread-safe, so concurrent first reads of Instance still
        /// create exactly one object.
        /// </summary>
        private static readonly Lazy<WpfLanguageDefiner> Lazy = new Lazy<WpfLanguageDefiner>(() =>
        {
            return new WpfLanguageDefiner();
        }, true);

        public static WpfLanguageDefiner Instance
        {
            get { return Lazy.Value; }
        }

        public void SetCurrentLanguage()
        {
            string currentLanguage = ReadLanguage();
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(currentLanguage);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(currentLanguage);
            // Only the UI culture gets a process-wide default, so new threads inherit translated
            // resources but keep their own formatting culture.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(currentLanguage);
        }

        private string ReadLanguage()
        {
            string requestedLanguage;
            try
            {
                dynamic settings = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText("Settings.json"));

                // A missing Language value casts to null and lands in the default branch.
                switch ((string)settings.General.Language)
                {
                    case "de":
                        requestedLanguage = "de";
                        break;
                    case "en":
                        requestedLanguage = "en";
                        break;
                    case "fr":
                        requestedLanguage = "fr";
                        break;
                    case "it":
                        requestedLanguage = "it";
                        break;
                    case "es":
                        requestedLanguage = "es";
                        break;
                    case "sv":
                        requestedLanguage = "sv";
                        break;

                    // Any unsupported value, such as "pt", becomes "de" and is written back so the
                    // next start reads a valid code.
                    default:
                        requestedLanguage = "de";
                        settings.General.Language = "de";
                        Tool.Helpers.GlobalMethods.SaveToJson(settings, "Settings.json");
                        break;
                }
            }
            catch (Exception)
            {
                // Covers a missing or malformed file, a missing General section or a failed save;
                // the file is left unchanged.
                requestedLanguage = "de";
            }
            return requestedLanguage.ToLower();
        }
    }
}
