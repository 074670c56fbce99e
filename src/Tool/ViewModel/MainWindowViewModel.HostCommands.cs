/*
 * Implements the host-list commands of the main window view model: edit, delete, wake, restart and
 * shutdown of selected hosts, plus search-column exclusion, the settings, help and about windows,
 * and a status ping over all hosts. Each ICommand property builds a new RelayCommand on every get
 * and delegates to an Execute method. Most commands read the shared selection _selectedItems and
 * write to two collections: Hosts, the filtered list on screen, and _allHosts, the full list that
 * searches rebuild Hosts from. A change must reach both, or the next search brings back stale
 * data. Settings are read by member name at runtime from _deserializedSettings, which is reloaded
 * from Settings.json after the settings window closes.
 */
using MvvmFoundation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WakeOnLan.LanguageResource;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Helpers.Extensions;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.Model;
using WakeOnLan.Tool.MessageWindow;
using WakeOnLan.Tool.View;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        #region AddEditHost
        //-------------------------------------------------------------------------------------------------
        // EDIT HOST WINDOW
        //-------------------------------------------------------------------------------------------------
        // When clicking on the Edit button
        private void ExecuteEditHost()
        {
            // Only the first selected host is edited, even when several rows are selected; with
            // none selected nothing opens.
            if (_selectedItems.Count == 0) return;
            //-------------------------------------------------------------------------------------------------
            // 1. Firsts getting the object which will be modified.
            var thisHost = _selectedItems.Cast<Host>().First();
            //-------------------------------------------------------------------------------------------------
            // 2. Creating a temporary object based on the selected host object.
            var tempItem = new Host
            {
                Id = thisHost.Id,
                IpAddress = thisHost.IpAddress,
                Hostname = thisHost.Hostname,
                MacAddress = thisHost.MacAddress,
                Domain = thisHost.Domain,
                Status = thisHost.Status,
                Comment = thisHost.Comment
            };
            //-------------------------------------------------------------------------------------------------
            // 3. Creating the ViewModel for the AddHostView with the right texts.
            var vm = new AddEditHostViewModel
            {
                WindowTitle = LanguageStrings.AddEditView_Title_Edit,
                ButtonText = LanguageStrings.Common_Save,
                SelectedHost = tempItem,
                SelectedHostCopy = JsonConvert.SerializeObject(tempItem)
            };
            //-------------------------------------------------------------------------------------------------
            // 4. Show the view in a window.
            var view = new AddEditHostView
            {
                DataContext = vm,
                Owner = Application.Current.MainWindow
            };
            // ShowDialog blocks until the edit window closes, so vm.IsSaved is read only after the
            // user has finished.
            view.ShowDialog();
            //-------------------------------------------------------------------------------------------------
            // 5. If Cancel or red X were pressed, just stop with the execution.
            if (!vm.IsSaved) return;
            //-------------------------------------------------------------------------------------------------
            // 6. Validate IP- and MAC-Address
            tempItem.IpAddress = FillEmptySections(tempItem.IpAddress, false);
            // Both addresses are normalised before the ping below, so the ping and the stored host
            // use the same final IP text.
            tempItem.MacAddress = FillEmptySections(tempItem.MacAddress, true);
            //-------------------------------------------------------------------------------------------------
            // 7. Ping the new IP-Address and set the status right after editing host.
            var ping = new Ping();
            // The ping runs synchronously on the UI thread with a 100 ms timeout. Any exception,
            // such as an unparsable address, sets the status to Offline instead of aborting the
            // save.
            try
            {
                var pingResult = ping.Send(tempItem.IpAddress, 100);
                tempItem.Status = pingResult != null && pingResult.Status == IPStatus.Success ? "Online" : "Offline";
            }
            catch
            {
                tempItem.Status = "Offline";
            }
            //-------------------------------------------------------------------------------------------------
            // 8. Find the Id from the IndexOf and asigning the edited host to it.
            Hosts[Hosts.IndexOf(Hosts.FirstOrDefault(x => x.Id == tempItem.Id))] = tempItem;
            // The full list is rebuilt as a new collection, with the host whose Id matches swapped
            // for the edited object. This keeps a later search from restoring the old values. The
            // line above has already replaced it in the displayed list.
            _allHosts = new ObservableCollection<Host>(_allHosts.Select(x => x.Id == tempItem.Id ? tempItem : x));
        }
        #endregion

        #region DeleteHost
        //-------------------------------------------------------------------------------------------------
        // DELETE HOST
        //-------------------------------------------------------------------------------------------------
        // Command for the ListViewContextMenu "DELETE HOST"
        public ICommand DeleteHost => new RelayCommand(ExecuteDeleteHost); // Binding RelayCommand with ExecuteDeleteHost

        /// <summary>
        /// Deletes every selected host from both lists after a Yes/No confirmation. The message
        /// uses the singular form for one host and the plural form, with the count, for more.
        /// </summary>
        private void ExecuteDeleteHost()
        {
            //-------------------------------------------------------------------------------------------------
            // 1. Check if host is selected, if not stop with the execution.
            if (_selectedItems.Count == 0) return;
            //-------------------------------------------------------------------------------------------------
            // 2. ShowMessage to confirm the deletion
            var msg = new MessageForm
            {
                DontAskPanel = {Visibility = Visibility.Collapsed},
                Title = LanguageStrings.MessageWindow_Title_Delete,
                ContentBlock =
                {
                    Text = _selectedItems.Count == 1
                        ? string.Format(LanguageStrings.MessageWindow_Message_Want_To_Host,
                            LanguageStrings.MessageWindow_Title_Delete.ToLower())
                        : string.Format(LanguageStrings.MessageWindow_Message_Want_To_Hosts,
                            LanguageStrings.MessageWindow_Title_Delete.ToLower(), _selectedItems.Count)
                },
                Owner = Application.Current.MainWindow
            };
            msg.ShowDialog();
            //-------------------------------------------------------------------------------------------------
            // 3. If NO is clicked cancel out from this method
            if (msg.Result != MessageBoxResult.Yes) return;
            // The selection is copied with ToList before the loop, so removing hosts never
            // enumerates _selectedItems while it changes. The counter i holds the number of
            // removals for the toast.
            var i = 0;
            //-------------------------------------------------------------------------------------------------
            // 4. If YES is clicked then run the delete procedures in the foreach loop
            foreach (var item in _selectedItems.ToList())
            {
                Hosts.Remove((Host) item);
                // Removing from _allHosts as well stops deleted hosts from reappearing when a
                // search rebuilds Hosts.
                _allHosts.Remove((Host) item);
                i++;
            }

            // One removal shows the singular text; for example, 3 removals format the plural text
            // with 3.
            _toast.ShowNotification(LanguageStrings.MessageWindow_Title_Delete, i == 1
                ? LanguageStrings.Toast_Message_Host_Deleted
                : string.Format(LanguageStrings.Toast_Message_Hosts_Deleted, i), 3000);
        }
        #endregion

        #region PowerOnHost
        //-------------------------------------------------------------------------------------------------
        // POWER ON
        //-------------------------------------------------------------------------------------------------
        public ICommand PowerOnHost => new RelayCommand(ExecutePowerOnHost); // Binding RelayCommand with ExecutePowerOnHost

        /// <summary>
        /// Sends Wake-on-LAN magic packets to the selected hosts after confirmation, then reports
        /// how many were sent.
        /// </summary>
        private void ExecutePowerOnHost()
        {
            if (_selectedItems.Count == 0) return;
            // i counts only the packets actually sent, not the hosts selected.
            var i = 0;
            //-------------------------------------------------------------------------------------------------
            var msg = new MessageForm
            {
                DontAskPanel = { Visibility = Visibility.Collapsed },
                Title = LanguageStrings.MessageWindow_Title_Wake,
                ContentBlock =
                {
                    Text = _selectedItems.Count == 1
                        ? string.Format(LanguageStrings.MessageWindow_Message_Want_To_Host,
                            LanguageStrings.MessageWindow_Title_Wake.ToLower())
                        : string.Format(LanguageStrings.MessageWindow_Message_Want_To_Hosts,
                            LanguageStrings.MessageWindow_Title_Wake.ToLower(), _selectedItems.Count)
                },
                Owner = Application.Current.MainWindow
            };
            msg.ShowDialog();
            //-------------------------------------------------------------------------------------------------
            if (msg.Result == MessageBoxResult.Yes)
            {
                // Inside this lambda, return only skips the current host; the loop continues with
                // the next one.
                _selectedItems.Cast<Host>().ToList().ForEach(x =>
                    {
                        // Hosts already marked Online are skipped, as are hosts whose MAC equals
                        // FF-FF-FF-FF-FF-FF.
                        if (x.Status.Equals("Online")) return;
                        if (x.MacAddress.Equals("FF-FF-FF-FF-FF-FF")) return;
                        if (_deserializedSettings.WakeOnLan.Mode.ToString().Equals("B"))
                        {
                            WakeUp.SendMagicPacket(x.MacAddress, "");
                        }
                        else
                        {
                            if (x.IpAddress.Equals("0.0.0.0")) return;
                            WakeUp.SendMagicPacket(x.MacAddress, x.IpAddress);
                        }
                        i++;
                    }
                );
            }
            else
            {
                // Answering anything but Yes shows a cancelled toast and returns before the wake
                // summary.
                _toast.ShowNotification(LanguageStrings.MessageWindow_Title_Cancelled,
                    LanguageStrings.MessageWindow_Message_Action_Cancelled, 3000);
                return;
            }
            //-------------------------------------------------------------------------------------------------
            _toast.ShowNotification(LanguageStrings.MessageWindow_Title_Wake, i == 1
                ? LanguageStrings.Toast_Message_Magic_Host
                : string.Format(LanguageStrings.Toast_Message_Magic_Hosts, i), 3000);
        }
        #endregion

        #region PowerOffHost
        /// <summary>
        /// Restart and shutdown share ShutdownRestartHosts; the flag is true for shutdown and false
        /// for restart.
        /// </summary>
        public ICommand RestartHost => new RelayCommand(ExecuteRestartHost); // Binding RelayCommand with ExecuteRestartHost

        private void
            ExecuteRestartHost() // The restart command, calls ShutdownRestartHosts with the shutdown flag set to false
        {
            // Both commands do nothing when no host is selected.
            if (_selectedItems.Count == 0) return;
            ShutdownRestartHosts(false);
        }

        public ICommand ShutdownHost => new RelayCommand(ExecuteShutdownHost); // Binding RelayCommand with ExecuteShutdownHost

        private void ExecuteShutdownHost()
        {
            if (_selectedItems.Count == 0) return;
            ShutdownRestartHosts(true);
        }
        #endregion

        #region MiscMethods
        public ICommand ClearSearch => new RelayCommand(ExecuteClearSearch);

        private void ExecuteClearSearch()
        {
            // Only the search text is cleared here; the search exclusions stay as they are.
            SearchTerm = "";
        }

        public ICommand ChangeColumnVisibility => new RelayCommand(ExecuteChangeColumnVisibility);

        private void ExecuteChangeColumnVisibility()
        {
            // Raising PropertyChanged for DeserializedSettings makes every binding on it re-read
            // its values before the settings are written to Settings.json.
            RaisePropertyChanged("DeserializedSettings");
            GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
        }

        public ICommand ExcludeFromSearch => new RelayCommand<MenuItem>(ExecuteExcludeFromSearch);

        private void ExecuteExcludeFromSearch(MenuItem sender)
        {
            // The menu header is reduced to a column key by removing spaces, hyphens and
            // underscores and lowercasing it. For example, "MAC-Address" becomes "macaddress". "PC
            // Name" becomes "pcname", which is mapped to the Hostname column and stored as
            // "hostname".
            var column = string.Join("", sender.Header.ToString().Split(' ', '-', '_'));
            if (column.ToLower().Equals("pcname")) column = "Hostname";

            // A checked menu item means the column is searched, so its key leaves the exclusions;
            // unchecking adds it.
            if (sender.IsChecked)
                _searchExclusions.Remove(column.ToLower());
            else
                _searchExclusions.Add(column.ToLower());

            GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            // The visible list is rebuilt from the full list with the current term and the updated
            // exclusions, so the change applies at once.
            Hosts = new ObservableCollection<Host>(
                _allHosts.SearchThroughCollection(SearchTerm, _searchExclusions));
        }
        #endregion

        #region MenuBar
        //-------------------------------------------------------------------------------------------------
        // MENUBAR
        //-------------------------------------------------------------------------------------------------
        // SETTINGS
        public ICommand OpenSettings => new RelayCommand(ExecuteOpenSettings);

        /// <summary>
        /// Opens the settings window, then reapplies the settings that affect this window: the ping
        /// timer and the list view.
        /// </summary>
        private void ExecuteOpenSettings()
        {
            var view = new SettingsView
            {
                Owner = Application.Current.MainWindow
            };

            view.ShowDialog();
            // Settings.json is read again after the dialog closes, so values written by the
            // settings window take effect here. The reload happens however the dialog was closed.
            DeserializedSettings = JsonConvert.DeserializeObject<object>(File.ReadAllText("Settings.json"));
            // PingSecond is read as whole seconds; for example, 30 gives a 30-second interval. The
            // interval is set before Start so that a started timer uses the new value.
            _dispatcherTimer.Interval = TimeSpan.FromSeconds((int)_deserializedSettings.General.PingSecond);

            if ((bool)_deserializedSettings.General.PingTimer)
                _dispatcherTimer.Start();
            else
                _dispatcherTimer.Stop();

            // The default view is refreshed so that rows pick up display changes from the reloaded
            // settings.
            CollectionViewSource.GetDefaultView(Hosts).Refresh();

            _toast.ShowNotification(LanguageStrings.Toast_Title_Saved, LanguageStrings.Toast_Message_Settings_Saved,
                3000);
        }

        //-------------------------------------------------------------------------------------------------
        // HELP
        public ICommand OpenHelp => new RelayCommand(ExecuteOpenHelp);

        private void ExecuteOpenHelp()
        {
            // Opens the help page with the system's default handler for web addresses.
            System.Diagnostics.Process.Start("https://www.product-help.example/");
        }

        //-------------------------------------------------------------------------------------------------
        // ABOUT
        public ICommand OpenAbout => new RelayCommand(ExecuteOpenAbout);

        /// <summary>
        /// Shows the About window modally, owned by the main window.
        /// </summary>
        private void ExecuteOpenAbout()
        {
            var view = new About
            {
                Owner = Application.Current.MainWindow
            };

            view.ShowDialog();
        }
        #endregion

        #region Miscellaneous
        //-------------------------------------------------------------------------------------------------
        // METHODS
        //-------------------------------------------------------------------------------------------------

        public async void PingHostList()
        {
            // The ping pass is skipped while the background worker is busy or the progress value
            // is not zero, so it never overlaps that work.
            if (_bgWorker.IsBusy) return;
            if (_progressbarValue != 0) return;

            // Hosts are pinged one after another with a 100 ms timeout each. Each await frees the
            // UI thread between pings, so many unreachable hosts delay the pass without freezing
            // the window. Any exception marks the host Offline.
            foreach (var host in _allHosts)
            {
                var ping = new Ping();

                try
                {
                    var pingResult = await ping.SendPingAsync(host.IpAddress, 100);
                    host.Status = pingResult.Status == IPStatus.Success ? "Online" : "Offline";
                }
                catch
                {
                    host.Status = "Offline";
                }
            }

            foreach (var host in Hosts)
            {
                // Each displayed host takes the status of the first host in the full list with the
                // same IP address. If no such host exists, the status becomes null.
                var firstOrDefault = _allHosts.FirstOrDefault(x => host.IpAddress.Equals(x.IpAddress));
                host.Status = firstOrDefault?.Status;
            }

            var stillRunning = true;
            while (stillRunning)
            {
                try
                {
                    // The view refresh is retried every 5 seconds until it stops throwing; each
                    // failure is written to the console.
                    CollectionViewSource.GetDefaultView(Hosts).Refresh();
                    stillRunning = false;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    stillRunning = true;
                    await Task.Delay(5000);
                }
            }
        }
        #endregion
    }
}
