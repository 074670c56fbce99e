/*
 * Checks one address in a deep scan. It pings the address, and if the address answers it queries
 * the host over WMI for its hostname, MAC address and domain. When no hostname comes back, it
 * takes the name of a local printer instead. It then adds the result to Hosts on the dispatcher
 * thread. The caller shares the counter by reference, so the progress bar moves for every address,
 * including unreachable ones.
 */
using LanguageStrings = WakeOnLan.LanguageResource.LanguageStrings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.Model;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel : MvvmFoundation.ObservableObject, IClosing
    {
        #region Deep Scan

        private void ScanHostFromIpRange(string ip, ICollection<string> ips, ref int i)
        {
            Ping ping = new Ping();
            // The value is computed before the increment and uses integer division, so with 4
            // addresses the first gives 1*99/4 = 24 and the last gives 99, never 100.
            ProgressbarValue = (i + 1) * 99 / ips.Count;
            i++;
            // A missing or failed reply within 100 ms ends the call here, after the counter has
            // already moved.
            if (ping.Send(ip, 100)?.Status != IPStatus.Success) return;

            var mac = "";
            var hostname = "";
            var domain = "";
            var comment = "";

            var connectoptions = new ConnectionOptions { EnablePrivileges = true };
            // For the local machine no user, password or authority is set, because WMI refuses
            // user credentials on local connections.
            if (!ip.Equals(GetLocalHostData.GetLocalIp()))
            {
                if ((bool)DeserializedSettings.DeepScan.UseDifferentUser)
                {
                    connectoptions.Username = DeserializedSettings.DeepScan.Username.ToString();
                    // The stored password is decrypted with the username as the key.
                    connectoptions.Password = StringCipher.Decrypt(DeserializedSettings.DeepScan.Password.ToString(),
                        DeserializedSettings.DeepScan.Username.ToString());
                }
                connectoptions.Authority = "ntlmdomain:" + DeserializedSettings.DeepScan.Domain;
            }

            var scope = new ManagementScope("\\\\" + ip + "\\root\\CIMV2", connectoptions);
            var query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration");

            try
            {
                scope.Connect();
                var search = new ManagementObjectSearcher(scope, query);

                foreach (ManagementObject obj in search.Get())
                {
                    if ((Boolean)obj["IPEnabled"])
                    {
                        // Only the adapter's first address is compared with the target, and a
                        // later matching adapter overwrites the earlier values.
                        var ipCheck = (obj["IPAddress"] as string[])?[0]; //!!! WICHTIG für Übereinstimmung
                        if (ip.Equals(ipCheck))
                        {
                            hostname = (obj["DNSHostName"].ToString());
                            // Colons are stripped and a hyphen is put after every pair except the
                            // last, so "aa:bb:cc:dd:ee:ff" becomes "AA-BB-CC-DD-EE-FF".
                            mac = Regex.Replace(obj["MacAddress"].ToString().ToUpper().Replace(":", string.Empty),
                                ".{2}(?!$)", "$0-");
                            domain = obj["DNSDomain"]?.ToString();
                        }
                    }
                }

                // The domain starts as "", so it is null only when a matched adapter reported no
                // DNSDomain.
                if (domain == null) {
                    var query2 = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                    var search2 = new ManagementObjectSearcher(scope, query2);

                    foreach (ManagementObject obj2 in search2.Get()) {
                        if ((Boolean) obj2["partofdomain"]) {
                            domain = obj2["Domain"].ToString();
                        }
                        else {
                            domain = "Not part of a Domain";
                        }
                    }
                }
            }
            catch (ManagementException exp) {
                comment = LanguageStrings.Error_Wmi_Execute_Wmi_Method + exp.Message;
            }
            catch (System.UnauthorizedAccessException unAuthorizedEx) {
                comment = LanguageStrings.Error_Wmi_Connection_Username_Password_Incorrect + unAuthorizedEx.Message;
            }
            catch (ArgumentException argEx) {
                comment = LanguageStrings.Error_Wmi_Connection_Username_Not_Set + argEx.Message;
            }
            catch (COMException comEx) {
                comment = LanguageStrings.Error_Wmi_Connection_Not_Established + comEx.Message;
            }
            catch (Exception ex) {
                // Other errors are only written to the console and leave the comment empty.
                Console.WriteLine(ex.ToString() + "\n");
            }

            if (hostname.Equals("")) {
                // Backslashes and quotes are escaped so the address stays inside the WQL string
                // literal.
                var escapedIp = ip.Replace("\\", "\\\\").Replace("'", "\\'");
                // This query runs against the local machine, not the scanned host, and matches
                // printers whose port name ends with the address.
                var query3 = new ManagementObjectSearcher("root\\CIMV2", "SELECT * from Win32_Printer WHERE PortName LIKE '%" + escapedIp + "'");

                foreach (ManagementObject obj3 in query3.Get()) {
                    // If several printers match, the last one wins.
                    hostname = obj3["Name"].ToString();
                }
            }

            _dispatcher.Invoke(() => {
                // A host counts as a duplicate when its IP or MAC matches, ignoring case, and
                // empty stored fields never match.
                var founded = Hosts.FirstOrDefault(host => (!host.IpAddress.Equals("") && host.IpAddress.ToLower().Equals(ip.ToLower())) || (!host.MacAddress.Equals("") && host.MacAddress.ToLower().Equals(mac.ToLower())));
                if (founded != null) return;

                Hosts.Add(new Host {
                    IpAddress = ip,
                    MacAddress = mac,
                    Status = "Online",
                    Domain = domain,
                    Hostname = hostname,
                    Comment = comment.Replace("\r\n", "")
                });
                // Only newly added hosts are counted.
                _foundHosts++;
            });
        }
        #endregion
    }
}
