/*
 * Decides whether the main window may close and holds two address-text helpers for the view model.
 * OnClosing returns true to let the window close and false to keep it open. With no current file
 * it offers to save the host list to a newly chosen file and records that path in the settings.
 * With a current file it prompts only when the file's text differs from the serialized host list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using MvvmFoundation;
using Newtonsoft.Json;
using WakeOnLan.LanguageResource;
using WakeOnLan.Properties;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.MessageWindow;
using WakeOnLan.Tool.Model;
using ListView = System.Windows.Controls.ListView;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        /// <summary>
        /// Filled once, on first use of the type, and shared by every instance.
        /// </summary>
        private static readonly List<string> FirstLastIp = GetLocalHostData.GetLocalIpFirstAndLastInSubNet();

        #region Helper

        private long GetComparableIp(string ip)
        {
            return (long)int.Parse(ip.Split('.')[0]) * 256 * 256 * 256 +
                      int.Parse(ip.Split('.')[1]) * 256 * 256 +
                      int.Parse(ip.Split('.')[2]) * 256 + int.Parse(ip.Split('.')[3]);
        }

        /// <summary>
        /// Can be used to fill empty sections for a mac address or IP address. For MAC addresses
        /// the text "FF" will be generated and for an IP address the result will be "0".
        /// </summary>
        /// <param name="macOrIp">IP or MAC address to be corrected.</param>
        /// <param name="isMac">Indicates whether it is mac(true) or IP address (false)</param>
        private string FillEmptySections(string macOrIp, bool isMac = false)
        {
            int i = 0;
            string[] sections;
            if (isMac)
            {
                // An empty MAC becomes five dashes, which split into six empty sections and so
                // return "FF-FF-FF-FF-FF-FF".
                if (macOrIp.Equals("")) macOrIp = "-----";

                sections = macOrIp.Split('-');
                foreach (var part in sections)
                {
                    // i tracks the position because foreach gives no index; a one-character part
                    // such as "A" becomes "AF", and longer parts are kept as they are.
                    if (part.Equals(""))
                        sections[i] = "FF";
                    else if (part.Length < 2) sections[i] += "F";
                    i++;
                }
                return string.Join("-", sections);
            }
            else
            {
                if (macOrIp.Equals("")) macOrIp = "...";

                sections = macOrIp.Split('.');
                foreach (var part in sections)
                {
                    if (part.Equals(""))
                        sections[i] = "0";
                    else if (int.Parse(part) > 255) sections[i] = "255";
                    i++;
                }
                return string.Join(".", sections);
            }
        }

        #endregion

        public bool OnClosing()
        {
            if (CurrentFile.Equals(""))
            {
                // Without a file, an empty host list has nothing to lose, so the window closes
                // without a prompt.
                if (_allHosts.Count == 0) return true;
                MessageForm messageForm = new MessageForm
                {
                    DontAskPanel = { Visibility = Visibility.Collapsed },
                    Title = LanguageStrings.Common_Save,
                    ContentBlock = { Text = LanguageStrings.MessageWindow_Message_File_Save_Changes_New_File },
                    Owner = Application.Current.MainWindow
                };
                messageForm.ShowDialog();
                switch (messageForm.Result)
                {
                    case MessageBoxResult.Yes:
                        SaveFileDialog sfd = new SaveFileDialog
                        {
                            Filter = Resources.Allowed_File_Extensions,
                            Title = LanguageStrings.MainView_Common_Button_New
                        };
                        sfd.ShowDialog();
                        // An empty file name means the dialog was cancelled, so closing is
                        // aborted.
                        if (sfd.FileName.Length <= 0) return false;
                        using (var fs = File.Create(sfd.FileName))
                        {
                            CurrentFile = DeserializedSettings.General.LastFile = sfd.FileName;
                            var json = new UTF8Encoding(true).GetBytes(JsonConvert.SerializeObject(_allHosts));
                            fs.Write(json, 0, json.Length);
                        }
                        GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json"); //Saves settings after changing location.
                        return true;
                    case MessageBoxResult.No:
                        return true;
                    // Any result other than Yes or No cancels the close.
                    default:
                        return false;
                }
            }

            //Checks if file has been changed and then suggest to save otherwise close without any messages.
            try
            {
                // Equal text means nothing changed since the last save. If reading fails, the
                // exception is swallowed and the user is asked instead.
                if (GlobalMethods.ReadFromJson(CurrentFile).Equals(JsonConvert.SerializeObject(_allHosts))) return true;
            }
            catch
            {
            }

            MessageForm message = new MessageForm
            {
                DontAskPanel = { Visibility = Visibility.Collapsed },
                Title = LanguageStrings.Common_Save,
                ContentBlock = { Text = LanguageStrings.MessageWindow_Message_File_Save_Changes },
                Owner = Application.Current.MainWindow
            };
            message.ShowDialog();
            switch (message.Result)
            {
                case MessageBoxResult.Yes:
                    // Overwrites the current file in place, without a file dialog.
                    GlobalMethods.SaveToJson(_allHosts, CurrentFile);
                    return true;
                case MessageBoxResult.No:
                    return true;
                default:
                    return false;
            }
        }
    }
}
