/*
 * Holds the main window's bindable state (IP range, search text, progress, host list, settings)
 * and runs the network scans that fill the host list. A simple scan runs in a BackgroundWorker
 * over every address from RangeStart to RangeEnd. It pings each address and adds each new
 * responding host to both Hosts and _simpleSearchResult. ExtendedSimpleScan later resolves details
 * for those collected hosts in parallel tasks. The deep scan starts one task per address, spaced
 * by a sleep, and the tasks share a SweepScope counter for progress. The scans share _isScanning,
 * _cancellationTokenSource, ProgressbarValue and _foundHosts, and the task-based scans end by
 * resetting progress and copying _hosts into _allHosts, so SearchTerm filters the latest list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WakeOnLan.LanguageResource;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Helpers.Extensions;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.MessageWindow;
using WakeOnLan.Tool.Model;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : MvvmFoundation.ObservableObject, IClosing
    {
        /// <summary>
        /// The range strings are only parsed by IPAddress.Parse when a scan starts, so a malformed
        /// value is accepted here and fails there.
        /// </summary>
        public string RangeStart
        {
            get => _rangeStart;
            set
            {
                _rangeStart = value; RaisePropertyChanged("RangeStart");
            }
        }

        public string RangeEnd
        {
            get => _rangeEnd;
            set
            {
                _rangeEnd = value;
                RaisePropertyChanged("RangeEnd");
            }
        }

        public string CurrentFile
        {
            get => _currentFile;
            set
            {
                _currentFile = value;
                RaisePropertyChanged("CurrentFile");
            }
        }

        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                _searchTerm = value;
                // Builds a new collection filtered from _allHosts rather than filtering Hosts in
                // place, so a later term still searches every host. Hosts added to this filtered
                // list reach _allHosts only when a scan ends and copies _hosts back.
                Hosts = new ObservableCollection<Host>(_allHosts.SearchThroughCollection(value, _searchExclusions));
                RaisePropertyChanged("SearchTerm");
            }
        }



        /// <summary>
        /// The simple scan writes _progressbarValue directly and routes the value through
        /// ReportProgress, which ends up back in this setter via BgWorker_ProgressChanged.
        /// </summary>
        public int ProgressbarValue
        {
            get => _progressbarValue;
            set
            {
                _progressbarValue = value;
                RaisePropertyChanged("ProgressbarValue");
            }
        }




        public ObservableCollection<Host> Hosts
        {
            get => _hosts;
            set
            {
                _hosts = value;
                RaisePropertyChanged("Hosts");
            }
        }

        public ObservableCollection<object> SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Being dynamic, members such as General.ResolveHostnameTimeout are bound at run time, so
        /// a missing member only throws when CreateHost reads it.
        /// </summary>
        public dynamic DeserializedSettings //used to hold setting values, instead of uncastable externalFile.Setting
        {
            get => _deserializedSettings;
            set
            {
                _deserializedSettings = value;
                RaisePropertyChanged("DeserializedSettings");
            }
        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer raises Tick on its dispatcher's thread, so each interval's
            // PingHostList starts there.
            PingHostList();
        }

        /// <summary>
        /// Runs both lookups synchronously on the calling thread, so a scan waits up to the
        /// configured reverse-DNS timeout per host. Returns null when neither lookup found
        /// anything.
        /// </summary>
        private Host CreateHost(string ip)
        {
                    string hostnameAndDomain = GetHostDataByIp.GetReverseDns(ip, (int)_deserializedSettings.General.ResolveHostnameTimeout);


                    string mac = GetHostDataByIp.GetMacByIp(ip); 

                    string domain = "";
                    string computername = "";
                    // Splits at the first dot, e.g. "pc01.corp.local" gives Hostname "pc01" and
                    // Domain "corp.local". A name without a dot leaves both fields empty, though
                    // it still counts as found for the null check below.
                    if (hostnameAndDomain.Contains("."))
                    {
                        List<string> domainTemp = hostnameAndDomain.Split('.').ToList();

                        computername = domainTemp[0];
                        domainTemp.RemoveAt(0);

                        domain = string.Join(".", domainTemp);
                    }

                    if (mac.Equals("") && hostnameAndDomain.Equals(""))
                        return null;

                    return new Host
                    {
                        Hostname = computername,
                        IpAddress = ip,
                        MacAddress = mac,
                        Domain = domain,
                        Status = "Online",
                        Comment = ""
                    };
        }

        /// <summary>
        /// Resolves details for the hosts collected by the simple scan, one task per host, each
        /// passing the shared DeepScanState to HostLookup.
        /// </summary>
        private async void ExtendedSimpleScan()
        {
            _isScanning = true;
            int i = 0; //tasks

            List<Task> tasks = new();

            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;
            DeepScanState deepScan = new DeepScanState { owner = this };

            // ToList takes a snapshot, so hosts added to _simpleSearchResult while tasks run do
            // not disturb the enumeration.
            _simpleSearchResult.ToList().ForEach((entry) =>
            {
                tasks.Add(Task.Run(() =>
                {
                    i++;
                    // With 4 entries, the first task sets ceil(100/4) = 25 and the third sets 75.
                    ProgressbarValue = (int)Math.Ceiling(i * 100d / _simpleSearchResult.Count);
                    if (token.IsCancellationRequested)
                    {
                        _isScanning = false;
                        ProgressbarValue = 100; 


                        // The dialog must be built on the UI thread; Invoke also blocks this task
                        // until the user closes it.
                        _dispatcher.Invoke(() =>
                        {
                            new MessageForm
                            {
                                DontAskPanel =
                                {
                                    Visibility = Visibility.Collapsed
                                },
                                Ok = {Visibility = Visibility.Visible},
                                YesNoCancel = { Visibility = Visibility.Collapsed},
                                Title = LanguageStrings.MessageWindow_Title_Cancelled,
                                ContentBlock = {Text = LanguageStrings.MessageWindow_Message_Search_Cancelled},
                                Owner = Application.Current.MainWindow
                            }.ShowDialog();
                        });
                       

                        ProgressbarValue = 0;
                        _foundHosts = 0;

                        _allHosts = _hosts;
                        _simpleSearchResult.Clear();
                        return;
                    }
                    //realtime printing to window
                    new HostLookup { host = entry, state = deepScan }.ResolveHostDetails();
                }, token));
            });

            // WhenAll rethrows when any task was cancelled or faulted. The empty catch lets the
            // closing steps below still run.
            try
            {
                await Task.WhenAll(tasks);
            }
            catch
            {

            }

            _isScanning = false;


            ProgressbarValue = 100;


            new MessageForm
            {
                DontAskPanel =
                {
                    Visibility = Visibility.Collapsed
                },
                Ok = {Visibility = Visibility.Visible },
                YesNoCancel = { Visibility = Visibility.Collapsed },
                Title = LanguageStrings.MessageWindow_Title_Finished,
                ContentBlock = {Text = LanguageStrings.MessageWindow_Message_Deep_Finished},
                Owner = Application.Current.MainWindow
            }.ShowDialog();

            ProgressbarValue = 0;
            _foundHosts = 0;

            // Makes the hosts found during the scan part of the list that SearchTerm filters.
            _allHosts = _hosts;
            _simpleSearchResult.Clear(); //hosts may have been added
        }

        /// <summary>
        /// DoWork handler: pings addresses one after another on the worker thread, so each
        /// unanswered address costs about the 100 ms ping timeout.
        /// </summary>
        private void BgWorker_SimpleScanAsync(object sender, DoWorkEventArgs e)
        {
            List<string> ips = RangeFinder.GetIpRange(IPAddress.Parse(_rangeStart), IPAddress.Parse(_rangeEnd)).ToList();


            int i = 0;

            foreach (string ip in ips)
            {
                // Counts the current address before pinging it, e.g. with 10 addresses the first
                // reports 10 and the last reports 100 while its ping is still pending.
                _progressbarValue = (int)Math.Ceiling((i + 1) * 100d / ips.Count);

                // ReportProgress hands the value to BgWorker_ProgressChanged, which sets the bound
                // property.
                _bgWorker.ReportProgress(_progressbarValue == 0 ? 1 : _progressbarValue);

                //bg worker can be cancelled by user
                if (_bgWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return; //if no return is there it continues (ReportProgress)
                }

                //ping => (shows if host is online); 100ms wait time
                Ping ping = new();
                PingReply answer = ping.Send(ip, 100);

                if (answer.Status == IPStatus.Success)
                {
                    // The slow lookups stay on the worker thread; only the collection change below
                    // is marshalled to the dispatcher, because Hosts is bound to the window.
                    Host host = CreateHost(ip);
                    _dispatcher.Invoke(() =>
                    {
                        // Skips a host whose IP or MAC already appears in Hosts, compared
                        // case-insensitively. Empty fields on existing hosts never count as
                        // matches.
                        if (host != null && Hosts.FirstOrDefault(x =>
                                (!x.IpAddress.Equals("") && x.IpAddress.ToLower().Equals(host.IpAddress.ToLower()) ||
                                 (!x.MacAddress.Equals("") && x.MacAddress.ToLower().Equals(host.MacAddress.ToLower())))) == null)
                        {
                            _foundHosts++;
                            Hosts.Add(host);
                            _simpleSearchResult.Add(host);
                        }
                    });
                }
                i++;
            }
        }

        /// <summary>
        /// Starts one task per address in the range. Each task scans its address and advances the
        /// shared scope counter that drives progress.
        /// </summary>
        private async void BgWorker_DeepScanAsync(object sender, DoWorkEventArgs e)
        {
            _isScanning = true;

            List<string> ips = RangeFinder.GetIpRange(IPAddress.Parse(_rangeStart), IPAddress.Parse(_rangeEnd)).ToList();
            // All tasks pass scope.i by ref, so they share one counter held on the scope object.
            SweepScope scope = new SweepScope { owner = this, ips = ips }; //progress bar

            List<Task> tasks = new();

            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSource.Token;

            foreach (string ip in ips)
            {
                // The sleep runs before each task is started. With 254 addresses, starting all
                // tasks alone takes about 25 seconds.
                Thread.Sleep(100); //100ms required so that not all ips get created at once
                if (token.IsCancellationRequested)
                {
                    // Returning here does not wait for tasks already started.
                    if (!_isScanning) return; //a scan task has shown the cancellation already
                    _isScanning = false;
                    ProgressbarValue = 100;


                    _dispatcher.Invoke(() =>
                    {
                        new MessageForm
                        {
                            DontAskPanel =
                            {
                                Visibility = Visibility.Collapsed
                            },
                            Ok = { Visibility = Visibility.Visible },
                            YesNoCancel = { Visibility = Visibility.Collapsed },
                            Title = LanguageStrings.MessageWindow_Title_Cancelled,
                            ContentBlock = { Text = LanguageStrings.MessageWindow_Message_Search_Cancelled },
                            Owner = Application.Current.MainWindow
                        }.ShowDialog();
                    });


                    ProgressbarValue = 0;
                    _foundHosts = 0;

                    _allHosts = _hosts;
                    return;
                }

                // Passing the token means tasks not yet started when cancellation comes are marked
                // cancelled without running.
                tasks.Add(Task.Run(() =>
                {
                    ScanHostFromIpRange(ip, scope.ips, ref scope.i);
                    // Checked after the address is scanned, so a task already scanning finishes
                    // its address first.
                    if (token.IsCancellationRequested && _isScanning) //only the first task to see it shows the cancellation
                    {
                        _isScanning = false;
                        ProgressbarValue = 100;


                        _dispatcher.Invoke(() =>
                        {
                            new MessageForm
                            {
                                DontAskPanel =
                                {
                                    Visibility = Visibility.Collapsed
                                },
                                Ok = { Visibility = Visibility.Visible },
                                YesNoCancel = { Visibility = Visibility.Collapsed },
                                Title = LanguageStrings.MessageWindow_Title_Cancelled,
                                ContentBlock = { Text = LanguageStrings.MessageWindow_Message_Search_Cancelled },
                                Owner = Application.Current.MainWindow
                            }.ShowDialog();
                        });


                        ProgressbarValue = 0;
                        _foundHosts = 0;

                        _allHosts = _hosts;
                        return;
                    }

                }, token));
            }
            

            try
            {
                await Task.WhenAll(tasks);
            }
            catch
            {

            }

            // The comment above holds: a task or the loop clears _isScanning when it shows the
            // cancellation dialog.
            if (!_isScanning) return; //cancelled: shown once above

            _isScanning = false;


            ProgressbarValue = 100;
            
            // Invoke blocks until this dialog is closed, so the found-hosts message below appears
            // only afterwards.
            _dispatcher.Invoke(() =>
            {
                new MessageForm
                {
                    DontAskPanel =
                    {
                        Visibility = Visibility.Collapsed
                    },
                    Ok = {Visibility = Visibility.Visible },
                    YesNoCancel = { Visibility = Visibility.Collapsed },
                    Title = LanguageStrings.MessageWindow_Title_Finished,
                    ContentBlock = {Text = LanguageStrings.MessageWindow_Message_Deep_Finished},
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            });
            _dispatcher.Invoke(new Action(scope.ShowFoundHostsMessage));


            ProgressbarValue = 0;
            _foundHosts = 0;

            _allHosts = _hosts;
        }

        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the thread that created the worker and sets the property, so the change
            // notification reaches the binding.
            ProgressbarValue = e.ProgressPercentage;
        }
    }
}
