/*
 * Implements the main window's commands for scanning an IP range, cancelling a scan, creating,
 * opening and saving host list files, and adding a host. A range search picks which handlers are
 * attached to the shared BackgroundWorker from the deep-scan setting, then starts it. Cancelling
 * signals both that worker and the cancellation token source. The file commands detect unsaved
 * changes by comparing the open file's text with a fresh JSON serialization of _allHosts, and ask
 * the user through MessageForm dialogs. They write the host list as JSON and store the chosen path
 * as LastFile in Settings.json.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using MvvmFoundation;
using Newtonsoft.Json;
using WakeOnLan.Properties;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Model;
using WakeOnLan.Tool.View;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.MessageWindow;
using System.Collections.Generic;
using WakeOnLan.LanguageResource;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        #region IP Range Search

        /// <summary>
        /// Clears Results and Executes Search for IP Range
        /// </summary>
        public ICommand SearchForIpRange => new RelayCommand(ExecuteSearchForIpRange, CanSearchForIpRange);

        /// <summary>
        /// Enabled only when the worker is idle, no scan is flagged, both range ends parse as IP
        /// addresses, and the value GetComparableIp gives for the start is not above the one for
        /// the end.
        /// </summary>
        private bool CanSearchForIpRange()
        {
            try
            {
                if (_bgWorker.IsBusy)
                    return false;

                if (_isScanning)
                    return false;

                // On a failed parse, TryParse sets the out value to null, which the next check
                // relies on.
                IPAddress.TryParse(_rangeStart, out var parsedStartIp);
                IPAddress.TryParse(_rangeEnd, out var parsedEndIp);

                if (parsedStartIp is null || parsedEndIp is null)
                    return false;

                return
                    GetComparableIp(_rangeStart) <=
                    GetComparableIp(_rangeEnd);
            }
            catch
            {
                // Any exception during the check disables the command rather than escaping from
                // CanExecute.
                return false;
            }
        }

        private void ExecuteSearchForIpRange()
        {
            // Starts the progress bar at a non-zero value before the worker runs.
            ProgressbarValue = 1;
            ClearSearch.Execute(null);
            // Handlers are removed before one set is re-added, so repeated searches never stack
            // duplicate subscriptions. Removing a handler that was never attached does nothing.
            _bgWorker.RunWorkerCompleted -= BgWorker_RunSimpleWorkerCompleted;

            _bgWorker.DoWork -= BgWorker_SimpleScanAsync;
            _bgWorker.DoWork -= BgWorker_DeepScanAsync;

            // The simple scan gets both a DoWork and a completion handler. The deep scan only gets
            // DoWork here.
            if (!(bool)DeserializedSettings.DeepScan.UseDeepScanOnly)
            {
                _bgWorker.RunWorkerCompleted += BgWorker_RunSimpleWorkerCompleted;
                _bgWorker.DoWork += BgWorker_SimpleScanAsync;
            }
            else
            {
                _bgWorker.DoWork += BgWorker_DeepScanAsync;
            }

            // RunWorkerAsync throws if the worker is already busy, which CanSearchForIpRange
            // guards against through IsBusy.
            _bgWorker.RunWorkerAsync();
        }

        #endregion

        #region Execute Commands

        /// <summary>
        /// Cancels Search and clears all Results
        /// </summary>
        public ICommand CancelSearch => new RelayCommand(ExecuteCancelSearch, CanCancelSearch);

        /// <summary>
        /// A cancelled CancellationTokenSource stays cancelled, so this stays disabled until
        /// _cancellationTokenSource refers to a new source.
        /// </summary>
        private bool CanCancelSearch() => 
            _cancellationTokenSource.IsCancellationRequested == false &&
            (_progressbarValue != 0 || _isScanning == true || _bgWorker.IsBusy == true);

        private void ExecuteCancelSearch()
        {
            // CancelAsync only sets CancellationPending for the DoWork handler to observe. The
            // token cancel reaches work that watches the token instead.
            _bgWorker.CancelAsync();
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Creates a New File, ask to save it if changes are found
        /// </summary>
        public ICommand NewFile => new RelayCommand(ExecuteNewFile);

        private void ExecuteNewFile()
        {
            try
            {
                // The unsaved-change prompt applies only when a file is open. A null CurrentFile
                // would throw here and end up in the outer catch.
                if (!CurrentFile.Equals(""))
                {
                    var hasChanges = true;

                    try
                    {
                        // Any textual difference between the file and the serialized _allHosts
                        // counts as a change. If reading fails, hasChanges stays true, so the user
                        // is still asked.
                        hasChanges = !GlobalMethods
                            .ReadFromJson(CurrentFile)
                            .Equals(JsonConvert.SerializeObject(_allHosts));
                    }
                    catch
                    {
                        //Ignore Exceptions

                    }

                    if (hasChanges)
                    {
                        var message = new MessageForm
                        {
                            DontAskPanel = { Visibility = Visibility.Collapsed },
                            Title = LanguageStrings.Common_Save,
                            ContentBlock = { Text = LanguageStrings.MessageWindow_Message_File_Save_Changes },
                            Owner = Application.Current.MainWindow
                        };

                        message.ShowDialog();

                        // Yes saves first, No discards the changes, and any other result (cancel
                        // or closing the dialog) aborts the whole command.
                        switch (message.Result)
                        {
                            case MessageBoxResult.Yes:
                                ExecuteSaveFile();
                                break;

                            case MessageBoxResult.No:
                                break;

                            default:
                                return;
                        }
                    }
                }

                var sf = new System.Windows.Forms.SaveFileDialog()
                {
                    Filter = Resources.Allowed_File_Extensions,
                    Title = LanguageStrings.MainView_Common_Button_New
                };

                sf.ShowDialog();

                // A cancelled dialog leaves FileName empty, which ends the command without
                // touching anything.
                if (sf.FileName.Length <= 0) return;

                // Answering Yes keeps the current hosts so they are written into the new file. Any
                // other answer empties both Hosts and _allHosts first.
                if (Hosts.Count != 0)
                {
                    var message = new MessageForm
                    {
                        DontAskPanel = { Visibility = Visibility.Collapsed },
                        Title = LanguageStrings.Common_Save,
                        ContentBlock = { Text = LanguageStrings.MessageWindow_Message_File_Current_List_New_File },
                        Owner = Application.Current.MainWindow
                    };

                    message.ShowDialog();

                    if (message.Result != MessageBoxResult.Yes)
                    {
                        Hosts.Clear();
                        _allHosts.Clear();
                    }
                }

                // File.Create overwrites an existing file. GetBytes never emits the byte order
                // mark, so the file holds only the JSON text of Hosts.
                using (var fs = File.Create(sf.FileName))
                {
                    CurrentFile = DeserializedSettings.General.LastFile =  sf.FileName;

                    var info =
                        new UTF8Encoding(true)
                            .GetBytes(JsonConvert.SerializeObject(Hosts));

                    fs.Write(info, 0, info.Length);
                }

                // Persists the settings so the new LastFile value survives a restart.
                GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            }
            catch (Exception e)
            {
                // Failures here are only written to the console; the user sees no message.
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Open an existing file and put it in the Results list
        /// </summary>
        public ICommand OpenFile => new RelayCommand(ExecuteOpenFile);

        private void ExecuteOpenFile()
        {
            try
            {
                if (!CurrentFile.Equals(""))
                {
                    bool hasChanges = true;
                    try
                    {
                        // Same change check as for a new file, but it reads through the
                        // _currentFile field.
                        hasChanges = !GlobalMethods.ReadFromJson(_currentFile).Equals(JsonConvert.SerializeObject(_allHosts));
                    }
                    catch
                    {
                        //Ignore Exceptions
                    }

                    if (hasChanges)
                    {
                        var message = new MessageForm
                        {
                            DontAskPanel = { Visibility = Visibility.Collapsed },
                            Title = LanguageStrings.Common_Save,
                            ContentBlock = { Text = LanguageStrings.MessageWindow_Message_File_Save_Changes_New_File },
                            Owner = Application.Current.MainWindow
                        };

                        message.ShowDialog();

                        switch (message.Result)
                        {
                            case MessageBoxResult.Yes:
                                ExecuteSaveFile();
                                break;

                            case MessageBoxResult.No:
                                break;

                            // Cancelling the save prompt leaves the current list and file
                            // untouched.
                            default:
                                return;
                        }
                    }
                }
                var opf = new OpenFileDialog()
                {
                    Filter = Resources.Allowed_File_Extensions,
                    Title = LanguageStrings.MainView_Common_Button_Open
                };

                // ShowDialog's result is ignored; an empty FileName is what signals cancellation.
                opf.ShowDialog();

                if (opf.FileName.Length <= 0) return;

                // Malformed JSON throws from DeserializeObject, and a null result is turned into
                // an InvalidDataException. Both land in the catch that reports an invalid file.
                var openedHosts = JsonConvert.DeserializeObject<ObservableCollection<Host>>(GlobalMethods.ReadFromJson(opf.FileName)) ?? throw new InvalidDataException();

                Hosts.Clear();

                // After this, Hosts and _allHosts refer to the same collection instance, so
                // changes through either are visible in both until one is reassigned.
                _allHosts = Hosts = openedHosts;

                CurrentFile = DeserializedSettings.General.LastFile = opf.FileName;

                // The loaded hosts are pinged before the settings are saved.
                PingHostList();

                GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
            }
            catch
            {
                // Every failure in this command, including reading the file or saving the
                // settings, is reported as an invalid file.
                var message = new MessageForm
                {
                    DontAskPanel = { Visibility = Visibility.Collapsed },
                    Ok = { Visibility = Visibility.Visible },
                    YesNoCancel = { Visibility = Visibility.Collapsed },
                    Title = LanguageStrings.MessageWindow_Title_Error,
                    ContentBlock = { Text = LanguageStrings.MessageWindow_Message_File_Not_Valid },
                    Owner = Application.Current.MainWindow
                };

                message.ShowDialog();
            }
        }

        /// <summary>
        /// Save the existing file
        /// </summary>
        public ICommand SaveFile => new RelayCommand(ExecuteSaveFile);

        private void ExecuteSaveFile()
        {
            try
            {
                // With no file open, this behaves like creating a file: the user picks a path and
                // _allHosts is written there. No toast is shown on that path.
                if (_currentFile.Length <= 0)
                {
                    var sf = new System.Windows.Forms.SaveFileDialog()
                    {
                        Filter = Resources.Allowed_File_Extensions,
                        Title = LanguageStrings.MainView_Common_Button_New
                    };

                    sf.ShowDialog();

                    if (sf.FileName.Length <= 0) return;

                    using (var fs = File.Create(sf.FileName))
                    {
                        CurrentFile = DeserializedSettings.General.LastFile = sf.FileName;

                        var info =
                            new UTF8Encoding(true)
                                .GetBytes(JsonConvert.SerializeObject(_allHosts));

                        fs.Write(info, 0, info.Length);
                    }

                    GlobalMethods.SaveToJson(DeserializedSettings, "Settings.json");
                }
                else
                {
                    // An existing file is overwritten with _allHosts, followed by a three-second
                    // toast.
                    GlobalMethods.SaveToJson(_allHosts, CurrentFile);

                    _toast.ShowNotification(LanguageStrings.Toast_Title_Saved, LanguageStrings.Toast_Message_File_Saved, 3000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                // A null _currentFile also ends up here and shows the not-saved toast.
                _toast.ShowNotification(LanguageStrings.MessageWindow_Title_Error, LanguageStrings.Toast_Message_File_Not_Saved, 3000);
            }
        }

        /// <summary>
        /// Opens the Add window with default values
        /// </summary>
        public ICommand AddHost => new RelayCommand(ExecuteAddHost);

        private void ExecuteAddHost()
        {
            // The placeholder address texts are the values the add window starts with.
            var tempItem = new Host
            {
                IpAddress = "...",
                MacAddress = "-----"
            };

            // SelectedHostCopy holds a JSON snapshot of the untouched item. The dialog edits
            // tempItem directly, and IsSaved decides whether the edits are kept.
            var viewModel = new AddEditHostViewModel
            {
                WindowTitle = LanguageStrings.AddEditView_Title_Add,
                ButtonText = LanguageStrings.AddEditView_Button_Add,
                SelectedHost = tempItem,
                SelectedHostCopy = JsonConvert.SerializeObject(tempItem)
            };

            var winAdd = new AddEditHostView
            {
                DataContext = viewModel,
                Owner = Application.Current.MainWindow
            };

            winAdd.ShowDialog();

            if (!viewModel.IsSaved) return;

            // Both addresses pass through FillEmptySections, with the flag true only for the MAC
            // address.
            tempItem.IpAddress = FillEmptySections(tempItem.IpAddress, false);
            tempItem.MacAddress = FillEmptySections(tempItem.MacAddress, true);

            // The duplicate check compares the IP text exactly (ordinal, case-sensitive) and
            // searches only _hosts.
            var exists = _hosts.FirstOrDefault(host => host.IpAddress.Equals(tempItem.IpAddress));

            if (exists != null)
            {
                var message = new MessageForm
                {
                    DontAskPanel = { Visibility = Visibility.Collapsed },
                    Title = LanguageStrings.MessageWindow_Title_Replace,
                    ContentBlock = { Text = LanguageStrings.MessageWindow_Message_Ip_Exists },
                    Owner = Application.Current.MainWindow
                };

                message.ShowDialog();

                // Yes replaces the existing entry in both lists, No adds the new host alongside
                // it, and any other result discards the new host.
                switch (message.Result)
                {
                    case MessageBoxResult.Yes:
                        Hosts.Remove(exists);
                        _allHosts.Remove(exists);
                        break;

                    case MessageBoxResult.No:
                        break;

                    default:
                        return;
                }
            }

            var pingSender = new Ping();

            try
            {
                // This is a synchronous ping with a 100 ms timeout, so the UI thread waits up to
                // that long. An exception, for example from an unusable address, marks the host
                // Offline.
                PingReply reply = pingSender.Send(tempItem.IpAddress, 100);
                tempItem.Status = ((reply != null) && (reply.Status == IPStatus.Success)) ? "Online" : "Offline";
            }
            catch
            {
                tempItem.Status = "Offline";
            }

            Hosts.Add(tempItem);
            // Union builds a new collection, which also ends any shared reference with Hosts. It
            // drops tempItem if an equal Host is already in _allHosts under Host's equality.
            _allHosts = new ObservableCollection<Host>(_allHosts.Union(new[] { tempItem }));
        }

        /// <summary>
        /// Opens the Edit window with the selected item in it
        /// </summary>
        public ICommand EditHost => new RelayCommand(ExecuteEditHost);
        #endregion
    }
}
