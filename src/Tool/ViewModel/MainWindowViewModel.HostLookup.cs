/*
 * Nested helpers of the main window view model fill in missing details for hosts already in the
 * list. A HostLookup queries one host over WMI for its DNS hostname, MAC address and domain. If no
 * hostname is found, it searches local printers by port name. It then runs a HostUpdate on the UI
 * dispatcher, which swaps that host's entry in Hosts for a merged copy. DeepScanState gives every
 * lookup of one scan the owner view model and a shared progress counter. SweepScope keeps a
 * counter, an IP list and the owner, and reports the number of found hosts in a modal dialog.
 */
using MvvmFoundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using WakeOnLan.LanguageResource;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.MessageWindow;
using WakeOnLan.Tool.Model;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : ObservableObject, IClosing
    {
        /// <summary>
        /// Pairs one host with the scan's shared DeepScanState.
        /// </summary>
        private sealed class HostLookup
        {
            public Host host;

            public DeepScanState state;

            internal void ResolveHostDetails()
            {
                // A host is queried only if it lacks a hostname, MAC or domain; complete hosts are
                // skipped and do not advance the progress counter.
                if (host.Hostname.Equals("") || host.MacAddress.Equals("") ||
                    host.Domain.Equals(""))
                {
                    // Progress is computed before the increment with integer division; with 4
                    // search results the first query sets (0+1)*99/4 = 24 and the fourth sets 99.
                    state.owner.ProgressbarValue =
                        (state.i + 1) * 99 / state.owner._simpleSearchResult.Count;
                    state.i++;
                    var mac = "";
                    var hostname = "";
                    var domain = "";
                    var comment = "";

                    var options = new ConnectionOptions { EnablePrivileges = true };

                    // Credentials and the NTLM authority apply only to remote hosts, because WMI
                    // rejects user credentials on local connections.
                    if (!host.IpAddress.Equals(GetLocalHostData.GetLocalIp()))
                    {
                        if ((bool)state.owner.DeserializedSettings.DeepScan.UseDifferentUser)
                        {
                            options.Username = state.owner.DeserializedSettings.DeepScan.Username.ToString();
                            // The stored password is decrypted with StringCipher, with the
                            // username as the second argument.
                            options.Password = StringCipher
                                .Decrypt(state.owner.DeserializedSettings.DeepScan.Password.ToString(),
                                    state.owner.DeserializedSettings.DeepScan.Username.ToString());
                        }

                        options.Authority = @"ntlmdomain:" + state.owner.DeserializedSettings.DeepScan.Domain;
                    }

                    var scope = new ManagementScope(@"\\" + host.IpAddress + @"\root\CIMV2", options);
                    var objectQuery = new System.Management.ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration");

                    try
                    {
                        scope.Connect();
                        var searcher = new ManagementObjectSearcher(scope, objectQuery);

                        foreach (ManagementObject result in searcher.Get())
                        {
                            // Only IP-enabled adapters whose first listed address equals the
                            // host's IP are used; if several match, the last one's values remain.
                            if ((bool)result["IPEnabled"])
                            {
                                //check if the ip is associated with this network adapter
                                if (host.IpAddress.Equals((result["IPAddress"] as string[])?[0]))
                                {
                                    hostname = result["DNSHostName"].ToString();

                                    // Normalizes the MAC, e.g. "00:1a:2b:3c:4d:5e" becomes
                                    // "001A2B3C4D5E", then the regex adds a dash after every pair
                                    // except the last, giving "00-1A-2B-3C-4D-5E".
                                    mac = Regex.Replace(
                                        result["MacAddress"].ToString().ToUpper().Replace(":", String.Empty),
                                        ".{2}(?!$)", "$0-");
                                    domain = result["DNSDomain"]?.ToString();
                                }
                            }
                        }

                        //if domain is null, no relevant ip address found so get the domain name
                        if (domain == null)
                        {
                            // Because domain starts as an empty string, this runs only when a
                            // matching adapter returned a null DNSDomain; it uses the computer's
                            // domain, or a fixed text if it is in none.
                            var objectQuery2 = new System.Management.ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                            var searcher2 = new ManagementObjectSearcher(scope, objectQuery2);

                            foreach (ManagementObject result in searcher2.Get())
                            {
                                if ((bool)result["partofdomain"])
                                {
                                    domain = result["Domain"].ToString();
                                }
                                else
                                {
                                    domain = "Not part of a Domain";
                                }
                            }
                        }
                    }
                    catch (ManagementException e)
                    {
                        // Each error text is appended to comment, which Apply later adds to the
                        // host's existing comment; the specific catches must stay ahead of the
                        // general one.
                        comment += LanguageStrings.Error_Wmi_Execute_Wmi_Method +
                                   e.Message;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        comment += LanguageStrings
                                       .Error_Wmi_Connection_Username_Password_Incorrect +
                                   e.Message;
                    }
                    catch (ArgumentException e)
                    {
                        comment += LanguageStrings.Error_Wmi_Connection_Username_Not_Set +
                                   e.Message;
                    }
                    catch (COMException e)
                    {
                        comment += LanguageStrings.Error_Wmi_Connection_Not_Established +
                                   e.Message;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is only written to the console, so comment stays empty
                        // and the host is still updated with whatever was gathered.
                        Console.WriteLine(e + "\n");
                    }

                    //if no active adapter has this ip address
                    if (hostname.Equals(""))
                    {
                        // Runs on the local machine, not the host's scope: it finds printers whose
                        // port name ends with the IP. Backslashes and quotes are escaped for the
                        // WQL literal, and the last match's name is kept.
                        var searcher1 = new ManagementObjectSearcher(@"root\CIMV2",
                            "SELECT * from Win32_Printer WHERE PortName LIKE '%" +
                            host.IpAddress.Replace(@"\", @"\\").Replace("'", @"\'") + "'");

                        foreach (ManagementObject result in searcher1.Get())
                        {
                            hostname = result["Name"].ToString();
                        }
                    }

                    var update = new HostUpdate
                    {
                        mac = mac,
                        domain = domain,
                        hostname = hostname,
                        comment = comment,
                        lookup = this
                    };

                    // Invoke runs Apply synchronously on the dispatcher thread, so the Hosts
                    // collection is changed there and this lookup waits until it is done.
                    state.owner._dispatcher.Invoke(new Action(update.Apply));
                }
            }

            /// <summary>
            /// Compares by Id, not by reference, because Apply replaces the entries with new Host
            /// objects.
            /// </summary>
            internal bool IsSameHost(Host other)
            {
                return other.Id == host.Id;
            }
        }

        /// <summary>
        /// Carries one lookup's results to the UI thread, where Apply merges them into Hosts.
        /// </summary>
        private sealed class HostUpdate
        {
            public string mac;

            public string domain;

            public string hostname;

            public string comment;

            public HostLookup lookup;

            internal void Apply()
            {
                var hosts = lookup.state.owner.Hosts;
                var index = hosts.IndexOf(hosts.FirstOrDefault(lookup.IsSameHost));

                // Empty found values keep the old MAC, hostname or domain, but a null domain is
                // stored as null. Status is set to "Online". A new comment is joined to an old one
                // with " ; " and CRLFs removed, so old "x" plus new "" gives "x ; ".
                hosts[index] = new Host
                {
                    IpAddress = lookup.host.IpAddress,
                    MacAddress = mac.Equals("") ? lookup.host.MacAddress : mac,
                    Status = "Online",
                    Domain = domain != null && domain.Equals("") ? lookup.host.Domain : domain,
                    Hostname = hostname.Equals("") ? lookup.host.Hostname : hostname,
                    Comment = (lookup.host.Comment.Equals("")
                                  ? ""
                                  : (lookup.host.Comment + " ; ")) +
                              comment.Replace("\r\n", "")
                };
            }
        }

        private sealed class SweepScope
        {
            public int i;

            public List<string> ips;

            public MainWindowViewModel owner;

            internal void ShowFoundHostsMessage()
            {
                // A modal dialog owned by the main window, showing only the OK button; the
                // singular message is used when exactly one host was found.
                new MessageForm
                {
                    DontAskPanel =
                    {
                        Visibility = Visibility.Collapsed
                    },
                    Ok =
                    {
                        Visibility = Visibility.Visible
                    },
                    YesNoCancel =
                    {
                        Visibility = Visibility.Collapsed
                    },
                    Title = LanguageStrings.MessageWindow_Title_Success,
                    ContentBlock =
                    {
                        Text = ((owner._foundHosts == 1)
                            ? String.Format(LanguageStrings.MessageWindow_Message_New_Host_Found, owner._foundHosts)
                            : String.Format(
                                LanguageStrings
                                    .MessageWindow_Message_New_Hosts_Found, owner._foundHosts))
                    },
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Shared by every HostLookup in one deep scan; i counts the lookups that have started a
        /// query and drives the progress value.
        /// </summary>
        private sealed class DeepScanState
        {
            public MainWindowViewModel owner;

            public int i;
        }
    }
}
