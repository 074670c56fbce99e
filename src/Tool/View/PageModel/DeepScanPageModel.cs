/*
 * Binds the deep-scan credentials stored in Settings.json to a view. The file is parsed when the
 * model is created, and the constructor copies username, password and domain into fields,
 * decrypting the password with the username as the key. Each setter raises change notification and
 * then writes all three values back, so edits persist at once; the save command does the same
 * write on demand.
 */
using MvvmFoundation;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Input;
using WakeOnLan.Tool.Helpers;

namespace WakeOnLan.Tool.View.PageModel
{
    internal class DeepScanPageModel : ObservableObject
    {
        /// <summary>
        /// This initializer runs before the constructor body, which reads its DeepScan section.
        /// </summary>
        dynamic _deserializedSettings = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText("Settings.json"));

        public DeepScanPageModel()
        {
            _username = _deserializedSettings.DeepScan.Username.ToString();
            // Username must be read first because it is the decryption key.
            _password = StringCipher.Decrypt(_deserializedSettings.DeepScan.Password.ToString(), _username);
            _domain = _deserializedSettings.DeepScan.Domain.ToString();
        }

        // Two-way data binding properties - deserialized settings
        public object DeserializedSettings
        {
            get { return _deserializedSettings; }
            set
            {
                _deserializedSettings = value;
                RaisePropertyChanged("DeserializedSettings");
            }
        }

        private string _username, _password, _domain;

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                RaisePropertyChanged("Username");
                // Saving re-encrypts the password under the new username, so the stored password
                // stays readable with the new key.
                SaveToJson();
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged("Password");
                SaveToJson();
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                _domain = value;
                RaisePropertyChanged("Domain");
                SaveToJson();
            }
        }

        // Two-way data binding methods
        public ICommand SaveSettings
        {
            get
            {
                // Each get builds a new command instance.
                return new RelayCommand(ExecuteSaveSettings);
            }
        }
        private void ExecuteSaveSettings()
        {
            SaveToJson();
        }

        private void SaveToJson()
        {
            _deserializedSettings.DeepScan.Username = Username;
            // The current Username is the encryption key, matching the decryption in the
            // constructor.
            _deserializedSettings.DeepScan.Password = StringCipher.Encrypt(Password, Username);
            _deserializedSettings.DeepScan.Domain = Domain;

            // Write the output JSON file to disk
            GlobalMethods.SaveToJson(_deserializedSettings, "Settings.json");
        }
    }
}
