/*
 * Backs the general settings page. It loads Settings.json into a dynamic object, exposes the ping
 * timeout, the hostname-resolve timeout and the UI language for binding, and writes accepted edits
 * back to the same file. Changing the language only takes effect through the restart command,
 * which saves the choice and relaunches the application.
 */
using MvvmFoundation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Model;

namespace WakeOnLan.Tool.View.PageModel
{
    class GeneralPageModel : ObservableObject
    {
        /// <summary>
        /// Read once when the object is created, as a field initializer. Every later change edits
        /// this object and rewrites the whole file from it.
        /// </summary>
        dynamic _deserializedSettings = JsonConvert.DeserializeObject<object>(File.ReadAllText("Settings.json"));
        /// <summary>
        /// Fixed set of selectable languages. The stored Language code picks the entry from this
        /// list.
        /// </summary>
        List<Country> _countryList = new List<Country> { new Country { CountryLanguage = "English", CountryCode = "en", CountryFlagUri = "/Commons/Resources/Icons/Countries/en.png" }, new Country { CountryLanguage = "Deutsch", CountryCode = "de", CountryFlagUri = "/Commons/Resources/Icons/Countries/de.png" }, new Country { CountryLanguage = "Français", CountryCode = "fr", CountryFlagUri = "/Commons/Resources/Icons/Countries/fr.png" }, new Country { CountryLanguage = "Italiano", CountryCode = "it", CountryFlagUri = "/Commons/Resources/Icons/Countries/it.png" }, new Country { CountryLanguage = "Español", CountryCode = "es", CountryFlagUri = "/Commons/Resources/Icons/Countries/es.png" }, new Country { CountryLanguage = "Svenska", CountryCode = "sv", CountryFlagUri = "/Commons/Resources/Icons/Countries/sv.png" } };
        Country _country;
        string _timeout;
        string _resolve;

        public GeneralPageModel()
        {
            _timeout = _deserializedSettings.General.PingSecond;
            _resolve = _deserializedSettings.General.ResolveHostnameTimeout;
            // Selects the entry whose code equals the saved language. List.Find returns null if no
            // entry matches.
            _country = _countryList.Find(x => x.CountryCode == _deserializedSettings.General.Language.ToString());
        }

        public dynamic DeserializedSettings
        {
            get { return _deserializedSettings; }
            set
            {
                _deserializedSettings = value;
                RaisePropertyChanged("DeserializedSettings");
            }
        }

        public List<Country> CountryList
        {
            get { return _countryList; }
            set
            {
                _countryList = value;
                RaisePropertyChanged("CountryList");
            }
        }

        public Country Country
        {
            get { return _country; }
            set
            {
                _country = value;
                RaisePropertyChanged("Country");
            }
        }

        public string Timeout
        {

            get { return _timeout; }
            set
            {
                // An empty or null box counts as zero. Text that is not a non-negative whole
                // number is dropped: nothing is stored or raised, so the binding keeps its old
                // value.
                if (value == "" || value == null) { value = "0"; }
                if (!uint.TryParse(value, out uint seconds)) { return; }

                // Caps the value, e.g. "123456" becomes "99999".
                if (seconds > 99999) { value = "99999"; }
                // Round-trips through an integer to normalise the text, e.g. "007" becomes "7".
                value = Convert.ToInt32(value).ToString();

                _timeout = value;
                RaisePropertyChanged("Timeout");

                // Each accepted keystroke is persisted immediately, not only through SaveSettings.
                DeserializedSettings.General.PingSecond = value;
                GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            }
        }

        public string Resolve
        {
            get { return _resolve; }
            set
            {
                if (value == "" || value == null) { value = "0";  }
                // Same validation as Timeout, but with no upper cap.
                if (!uint.TryParse(value, out _)) { return; }
                value = Convert.ToInt32(value).ToString();

                _resolve = value;
                RaisePropertyChanged("Resolve");

                DeserializedSettings.General.ResolveHostnameTimeout = value;
                GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            }
        }

        public ICommand SaveSettings =>
            new RelayCommand(ExecuteSaveSettings);

        void ExecuteSaveSettings()
        {
            GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
        }

        public ICommand RestartApp =>
            new RelayCommand(ExecuteRestartApp, CanRestartApp);

        private bool CanRestartApp()
        {
            // Enables restart only when the chosen language differs from the one saved in the
            // file.
            return Country.CountryCode != DeserializedSettings.General.Language.ToString();
        }

        void ExecuteRestartApp()
        {
            DeserializedSettings.General.Language = Country.CountryCode;
            // Saved before the new process starts, so the relaunched instance reads the new
            // language.
            GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }
    }
}
