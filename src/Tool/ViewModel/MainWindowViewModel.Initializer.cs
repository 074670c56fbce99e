/*
 * Sets up the main window's view model from the saved settings: a background worker, the fields
 * left out of host search, and the ping timer. If the settings ask for it, the last opened host
 * list is then loaded and pinged. Bad settings values are replaced, or cleared, and written back
 * to Settings.json.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.Model;
using WakeOnLan.Tool.Helpers;
using System.IO.Compression;
using System.Net.Sockets;
using MvvmFoundation;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        #region Methods

        private void Initializer()
        {
            // Progress reporting and cancellation are enabled, but only ProgressChanged is
            // subscribed here.
            _bgWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _bgWorker.ProgressChanged += BgWorker_ProgressChanged;

            // Id and OrderIndex are always left out of search, and so is each grid column whose
            // search flag is false, added in lower case.
            _searchExclusions.Add(nameof(Host.Id));
            _searchExclusions.Add(nameof(Host.OrderIndex));
            foreach (var column in _deserializedSettings.GridColumnSearch)
            {
                if (!(bool)column.Value)
                {
                    _searchExclusions.Add(column.Name.ToString().ToLower());
                }
            }
            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            try
            {
                // If PingSecond can't be cast to an int, the catch resets it to "60", giving a
                // 60-second interval, and saves the settings.
                _dispatcherTimer.Interval = new TimeSpan(0, 0, (int)_deserializedSettings.General.PingSecond);
            }
            catch
            {
                _deserializedSettings.General.PingSecond = "60";
                _dispatcherTimer.Interval = new TimeSpan(0, 0, (int)_deserializedSettings.General.PingSecond);
                GlobalMethods.SaveToJson(_deserializedSettings, "Settings.json");
            }

            // Pinging on a timer starts only when the PingTimer setting is true.
            if ((bool)_deserializedSettings.General.PingTimer)
            {
                _dispatcherTimer.Start();
            }

            if (!(bool)_deserializedSettings.General.OpenLastFile)
            {
                return;
            }
            try
            {
                // _allHosts and _hosts get the same collection. A failed read or parse jumps to
                // the catch before _currentFile is set.
                _allHosts = _hosts = JsonConvert.DeserializeObject<ObservableCollection<Host>>(GlobalMethods.ReadFromJson(_deserializedSettings.General.LastFile.ToString()));
                _currentFile = _deserializedSettings.General.LastFile.ToString();
                PingHostList();
            }
            catch
            {
                // An empty LastFile means no file was open before, so no error is shown.
                if (_deserializedSettings.General.LastFile.ToString().Equals(""))
                {
                    return;
                }
                MessageWindow.MessageForm MsgForm = new MessageWindow.MessageForm();
                MsgForm.DontAskPanel.Visibility = Visibility.Collapsed;
                MsgForm.Ok.Visibility = Visibility.Visible;
                MsgForm.YesNoCancel.Visibility = Visibility.Collapsed;

                MsgForm.Title = LanguageResource.LanguageStrings.MessageWindow_Title_Error;
                MsgForm.ContentBlock.Text = string.Format(LanguageResource.LanguageStrings.MessageWindow_Message_File_Not_Found, _deserializedSettings.General.LastFile.ToString());
                MsgForm.ShowDialog();
                // Clearing LastFile and saving stops the failing file from being tried on the next
                // start.
                _deserializedSettings.General.LastFile = "";
                GlobalMethods.SaveToJson(_deserializedSettings, "Settings.json");
            }
        }
        #endregion
    }
}
