/*
 * Holds the main window's state for wake-on-LAN host scanning and search: scan range, host lists,
 * search terms, progress counters, a background worker, a timer and a cancellation source. Field
 * initializers run first and load Settings.json; the constructor then captures the dispatcher and
 * calls Initializer.
 */
using MvvmFoundation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.Model;
using Task = System.Threading.Tasks.Task;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        #region Private Fields and assingnments

        private string _searchTerm;
        private int _progressbarValue;
        private int _foundHosts;
        private bool _isScanning;
        private BackgroundWorker _bgWorker;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// FirstLastIp must be static, since instance field initializers cannot use instance
        /// members; its first two elements become the default range.
        /// </summary>
        private string _rangeStart = FirstLastIp[0];
        private string _rangeEnd = FirstLastIp[1];
        private string _currentFile = "";
        /// <summary>
        /// The path is relative to the working directory, so a missing or malformed file throws and
        /// aborts construction.
        /// </summary>
        private dynamic _deserializedSettings = JsonConvert.DeserializeObject<object>(File.ReadAllText("Settings.json"));
        private readonly ObservableCollection<Host> _simpleSearchResult = new ObservableCollection<Host>();
        private ObservableCollection<Host> _hosts = new ObservableCollection<Host>();
        private ObservableCollection<Host> _allHosts = new ObservableCollection<Host>();
        private ObservableCollection<Object> _selectedItems = new ObservableCollection<object>();
        private readonly List<string> _searchExclusions = new List<string>();
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        private readonly ToastMessage _toast = new ToastMessage();
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        #endregion

        #region CTOR

        public MainWindowViewModel()
        {
            // CurrentDispatcher belongs to the calling thread, so build this object on the UI
            // thread; it is set before Initializer runs.
            _dispatcher = Dispatcher.CurrentDispatcher;

            Initializer();
        }
        #endregion
    }
}
