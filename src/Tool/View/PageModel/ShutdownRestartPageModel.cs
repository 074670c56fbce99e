/*
 * Holds the shutdown and restart page state as one shared view model backed by Settings.json.
 * Setting Option rereads the file, picks the Restart or Shutdown section, loads its values into
 * the fields and notifies every bound property. Most setters then write the whole settings tree
 * back through SaveToJson, which reads Option, so Option must be set before them.
 */
using Newtonsoft.Json;
using MvvmFoundation;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using WakeOnLan.Tool.Helpers;

namespace WakeOnLan.Tool.View.PageModel
{
    class ShutdownRestartPageModel : ObservableObject
    {
        private static readonly Lazy<ShutdownRestartPageModel> Lazy = new Lazy<ShutdownRestartPageModel>(() => new ShutdownRestartPageModel());
        /// <summary>
        /// Read when the singleton is built and again on every Option change, so switching options
        /// picks up what is currently in the file.
        /// </summary>
        private dynamic _deserializedSettings = JsonConvert.DeserializeObject(File.ReadAllText("Settings.json"));
        private bool _useDifferentUser;
        private string _option;
        private string _timeout;
        private string _reason;
        private string _username;
        private string _password;

        public static ShutdownRestartPageModel Instance => Lazy.Value;

        public string Option
        {
            get => _option;
            set
            {
                _deserializedSettings = JsonConvert.DeserializeObject(File.ReadAllText("Settings.json"));
                var settings = _deserializedSettings.Restart;

                // Any value other than "Shutdown" keeps the Restart section.
                if (value.Equals("Shutdown"))
                {
                    settings = _deserializedSettings.Shutdown;
                }

                _timeout = settings.Timeout;
                _reason = settings.Reason;
                _username = settings.Username;
                // The stored password is encrypted with the username as key, so both must come
                // from the same section.
                _password = StringCipher.Decrypt(settings.Password.ToString(), settings.Username.ToString());
                _useDifferentUser = (bool)settings.UseDifferentUser;

                _option = value;
                // Fields were set directly, bypassing the saving setters, so each bound property
                // is notified here instead.
                RaisePropertyChanged("Option");
                RaisePropertyChanged("Timeout");
                RaisePropertyChanged("Reason");
                RaisePropertyChanged("UseDifferentUser");
                RaisePropertyChanged("Username");
                RaisePropertyChanged("Password");
            }
        }

        public string Timeout
        {
            get => _timeout;
            set
            {
                // Empty input counts as zero.
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
                }

                uint timeout;
                // Non-numeric or negative text is dropped without changing the field or the file.
                if (!uint.TryParse(value, out timeout))
                {
                    return;
                }

                // Values above the cap are clamped, e.g. "400000000" becomes "300000000".
                if (timeout > 300000000)
                {
                    value = "300000000";
                }

                // Normalises the text, e.g. "007" becomes "7"; the cap keeps the value within int
                // range.
                value = Convert.ToInt32(value).ToString();

                _timeout = value;
                RaisePropertyChanged("Timeout");
                SaveToJson();
            }
        }

        public string Reason
        {
            get => _reason;
            set
            {
                _reason = value;
                RaisePropertyChanged("Reason");
                SaveToJson();
            }
        }

        public bool UseDifferentUser
        {
            get => _useDifferentUser;
            // Unlike the other setters this does not save; the value reaches the file on the next
            // save or the SaveSettings command.
            set
            {
                _useDifferentUser = value;
                RaisePropertyChanged("UseDifferentUser");
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged("Username");
                SaveToJson();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged("Password");
                SaveToJson();
            }
        }

        public ICommand SaveSettings => new RelayCommand(ExecuteSaveSettings);

        private void ExecuteSaveSettings() => SaveToJson();

        private void SaveToJson()
        {
            var settings = _deserializedSettings.Restart;
            if (Option.Equals("Shutdown"))
            {
                settings = _deserializedSettings.Shutdown;
            }

            settings.Timeout = Timeout;
            settings.Reason = Reason;
            settings.Username = Username;
            // Re-encrypted with the current username, so changing Username re-keys the stored
            // password.
            settings.Password = StringCipher.Encrypt(Password, Username);
            settings.UseDifferentUser = UseDifferentUser;

            // Writes the entire tree, including the section not being edited.
            GlobalMethods.SaveToJson(_deserializedSettings, "Settings.json");
        }
    }
}
