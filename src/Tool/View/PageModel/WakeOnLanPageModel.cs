/*
 * Keeps the Wake-on-LAN port and transmission mode in step with Settings.json. The whole file is
 * parsed into a dynamic object when an instance is created, and the constructor copies the two
 * values into backing fields. Each accepted change to either property raises a change
 * notification, updates the same dynamic object and rewrites the whole file through
 * GlobalMethods.SaveToJson, so edits are persisted immediately.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using Microsoft.CSharp.RuntimeBinder;
using MvvmFoundation;
using Newtonsoft.Json;
using WakeOnLan.Tool.Helpers;

namespace WakeOnLan.Tool.View.PageModel
{
    internal class WakeOnLanPageModel : ObservableObject
    {
        /// <summary>
        /// Runs before the constructor body; if Settings.json can't be read or parsed, creating the
        /// page model throws.
        /// </summary>
        private dynamic _deserializedSettings = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText("Settings.json"));
        private string _port;
        private string _transmissionMode;

        public WakeOnLanPageModel()
        {
            // Assigned to the backing fields directly, so loading raises no notifications and
            // writes nothing back to disk.
            _port = _deserializedSettings.WakeOnLan.Port;
            _transmissionMode = _deserializedSettings.WakeOnLan.Mode;
        }

        public dynamic DeserializedSettings
        {
            get => _deserializedSettings;
            set
            {
                _deserializedSettings = value;
                RaisePropertyChanged("DeserializedSettings");
            }
        }

        public string Port
        {
            get => _port;
            set
            {
                // An empty box is stored as port 0 instead of being rejected.
                if (string.IsNullOrEmpty(value))
                    value = "0";

                // Non-numeric or negative text fails the parse and is dropped silently, keeping
                // the previous port with no notification.
                if (!uint.TryParse(value, out var port))
                    return;
                // Values above 65535 are clamped, so "70000" becomes "65535".
                if (port > IPEndPoint.MaxPort)
                    value = IPEndPoint.MaxPort.ToString();

                // Round-tripping through an integer normalises the text, so "080" is stored as
                // "80".
                value = Convert.ToInt32(value).ToString();

                _port = value;
                RaisePropertyChanged("Port");
                // Writing into the shared settings object makes the save include every other
                // section unchanged.
                DeserializedSettings.WakeOnLan.Port = value;

                GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            }
        }

        public string TransmissionMode
        {
            get => _transmissionMode;
            set
            {
                _transmissionMode = value;
                RaisePropertyChanged("TransmissionMode");
                DeserializedSettings.WakeOnLan.Mode = value;

                GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            }
        }
    }
}
