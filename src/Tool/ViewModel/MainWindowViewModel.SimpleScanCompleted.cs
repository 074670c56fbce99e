/*
 * Runs when the background simple scan finishes: it shows a modal message with the outcome, resets
 * the progress bar, and may then offer a deep scan. The deep-scan question appears only if some
 * simple-scan result has an empty IP address, hostname or MAC address. A Yes answer can open a
 * credentials dialog, whose values are stored in the deep-scan settings, before ExtendedSimpleScan
 * runs. The settings are saved to Settings.json at the end, but the early returns skip that save.
 */
using MvvmFoundation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using WakeOnLan.LanguageResource;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.Model;
using WakeOnLan.Tool.MessageWindow;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;
using Microsoft.Win32;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        private void BgWorker_RunSimpleWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The text depends on the count. Exactly 1 uses the singular "host found" format,
            // while 0 or 3 use the plural format.
            MessageForm form = new MessageForm
            {
                DontAskPanel = { Visibility = Visibility.Collapsed },
                Ok = { Visibility = Visibility.Visible },
                YesNoCancel = { Visibility = Visibility.Collapsed },

                Title = e.Cancelled ? LanguageStrings.MessageWindow_Title_Cancelled : LanguageStrings.MessageWindow_Title_Success,
                ContentBlock = { Text = e.Cancelled ? LanguageStrings.MessageWindow_Message_Action_Cancelled : (_foundHosts == 1 ? string.Format(LanguageStrings.MessageWindow_Message_New_Host_Found, _foundHosts) : string.Format(LanguageStrings.MessageWindow_Message_New_Hosts_Found, _foundHosts)) },
                Owner = Application.Current.MainWindow
            };
            form.ShowDialog();

            ProgressbarValue = 0;
            _allHosts = _hosts;

            // With no new hosts the method returns here, so the counter is not reset and the
            // settings are not saved.
            if (_foundHosts == 0)
                return;

            // Resetting the counter makes the next scan count from zero.
            _foundHosts = 0;

            if ((bool)DeserializedSettings.DeepScan.DontAskForDeepScan)
                return;

            // Ask to execute a deep scan
            MessageForm messageForm = new MessageForm
            {
                Cancel = { Visibility = Visibility.Collapsed },
                Title = LanguageStrings.MessageWindow_Title_Run_Deep,
                ContentBlock = { Text = LanguageStrings.MessageWindow_Message_Do_Deep_Scan },
                Owner = Application.Current.MainWindow
            };


            // Each result adds one flag, which is true when one of its fields is an empty string.
            List<bool> showDialog = new List<bool>();
            _simpleSearchResult.ToList().ForEach(host =>
            {
                if (!host.IpAddress.Equals("") && !host.Hostname.Equals("") && !host.MacAddress.Equals("") && !host.MacAddress.Equals(""))
                    showDialog.Add(false);
                else
                    showDialog.Add(true);
            });

            // If every result is complete, the question stays hidden, and the lines below read the
            // state of a form that was never shown.
            if (showDialog.Contains(true))
                messageForm.ShowDialog();

            DeserializedSettings.DeepScan.DontAskForDeepScan = messageForm.DontAskAgain.IsChecked;

            if (messageForm.Result == MessageBoxResult.Yes)
            {
                LoginForm loginForm = new LoginForm()
                {
                    Owner = Application.Current.MainWindow
                };

                if (!(bool)DeserializedSettings.DeepScan.DontAskForUserCredentials)
                {
                    loginForm.ShowDialog();

                    DeserializedSettings.DeepScan.UseDifferentUser = loginForm.UserCred.IsChecked;
                    DeserializedSettings.DeepScan.Username = loginForm.Username.Text;
                    // The password is encrypted with the username as the key before it goes into
                    // the settings.
                    DeserializedSettings.DeepScan.Password = StringCipher.Encrypt(loginForm.Password.Text, loginForm.Username.Text);

                    DeserializedSettings.DeepScan.Domain = loginForm.Domain.Text;

                    // If the user does not continue, the results are dropped, so no deep scan runs
                    // on them.
                    if (!loginForm.Continue)
                        _simpleSearchResult.Clear();

                    DeserializedSettings.DeepScan.DontAskForUserCredentials = loginForm.DontAskAgain.IsChecked;
                }
                else
                    loginForm.Continue = true;

                if (loginForm.Continue)
                {
                    // Answering Yes while ticking "don't ask again" makes the deep scan the only
                    // scan mode.
                    if (messageForm.DontAskAgain.IsChecked != null && messageForm.DontAskAgain.IsChecked.Value == true)
                        DeserializedSettings.DeepScan.UseDeepScanOnly = true;

                    ExtendedSimpleScan();
                }
            }
            else
                _simpleSearchResult.Clear();

            // Once the deep-scan question is suppressed, the credentials prompt is suppressed too,
            // so the saved credentials get reused.
            if ((bool)DeserializedSettings.DeepScan.DontAskForDeepScan)
                DeserializedSettings.DeepScan.DontAskForUserCredentials = true;

            GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
        }
    }
}
