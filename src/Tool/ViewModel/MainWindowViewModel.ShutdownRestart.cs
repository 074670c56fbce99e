/*
 * Asks the user to confirm, then restarts or shuts down each selected online host by connecting
 * over WMI to its root\CIMV2 namespace and creating a remote process that runs the Windows
 * shutdown command. The restart or shutdown settings block supplies the credentials, timeout and
 * reason. The per-host tasks run together under Task.WhenAll and share the _foundHosts counter,
 * which is read afterwards to choose and word the toast, then reset to zero. A failure on one host
 * is reported in a message box for that host and does not stop the others.
 */
using MvvmFoundation;
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Model;

namespace WakeOnLan.Tool.ViewModel
{
    public partial class MainWindowViewModel: ObservableObject, Interfaces.IClosing
    {
        /// <summary>
        /// isShutdown picks the action: true runs shutdown -s, false (the default) runs shutdown
        /// -r.
        /// </summary>
        private async void ShutdownRestartHosts(bool isShutdown = false)
        {
            // The same localized title is used for the dialog caption, lowercased inside the
            // question text and used again as the toast title.
            var title = isShutdown ? LanguageResource.LanguageStrings.Common_Shutdown : LanguageResource.LanguageStrings.Common_Restart;

            try
            {
                // Hiding DontAskPanel means this confirmation cannot be suppressed, so it appears
                // on every call.
                MessageWindow.MessageForm message = new MessageWindow.MessageForm()
                {
                    DontAskPanel =
                    {
                        Visibility = Visibility.Collapsed,
                    },
                    Title = title
                };

                // Singular and plural texts differ; with three hosts selected the plural format
                // gets the lowercased title and 3.
                message.ContentBlock.Text = _selectedItems.Count == 1
                            ? string.Format(LanguageResource.LanguageStrings.MessageWindow_Message_Want_To_Host, title.ToLower())
                            : string.Format(LanguageResource.LanguageStrings.MessageWindow_Message_Want_To_Hosts, title.ToLower(), _selectedItems.Count);

                message.Owner = Application.Current.MainWindow;
                // ShowDialog is modal, so nothing below runs until the user answers.
                message.ShowDialog();

                if (message.Result == MessageBoxResult.Yes)
                {
                    var setting = _deserializedSettings.Restart;

                    if(isShutdown)
                        setting = _deserializedSettings.Shutdown;

                    // Cast<Host> throws if a selected item is not a Host, which lands in the outer
                    // catch before any host is contacted.
                    await Task.WhenAll(_selectedItems.Cast<Host>().ToList().Select(
                            async x =>
                         {
                             // The status must equal "Online" exactly; any other host is skipped
                             // without a message and is not counted.
                             if (!x.Status.Equals("Online"))
                             {
                                 return;
                             }

                             ConnectionOptions connectionOptions = new ConnectionOptions();
                             connectionOptions.EnablePrivileges = true;

                             // Stored credentials are applied only to remote hosts; a host whose
                             // IP matches the local IP is connected with the current account.
                             if ((bool)setting.UseDifferentUser && !x.IpAddress.Equals(GetLocalHostData.GetLocalIp()))
                             {
                                 connectionOptions.Username = setting.Username.ToString();
                                 // The stored password is decrypted with the username passed as
                                 // the second argument, so changing the username leaves the stored
                                 // password unreadable.
                                 connectionOptions.Password = StringCipher.Decrypt(setting.Password.ToString(), setting.Username.ToString());
                                 // The "ntlmdomain:" authority selects NTLM authentication against
                                 // the host's domain.
                                 connectionOptions.Authority = "ntlmdomain:" + x.Domain;
                             }

                             var ping = new Ping();
                             await ping.SendPingAsync(x.IpAddress, 1);

                             ManagementScope scope = new ManagementScope($@"\\{x.IpAddress}\root\CIMV2", connectionOptions);

                             try
                             {
                                 scope.Connect();
                                 

                                 ManagementPath path = new ManagementPath("Win32_Process");
                                 ManagementClass classInstance = new ManagementClass(scope, path, new ObjectGetOptions());
                                 ManagementBaseObject args = classInstance.GetMethodParameters("Create");
                                 // With Timeout 30 and Reason Update "now", this builds shutdown
                                 // -r  -t 30 -f -c "Update 'now'"; inner double quotes become
                                 // single quotes so the -c argument stays one quoted string, and
                                 // an empty reason drops -c.
                                 args["CommandLine"] = "shutdown" + (isShutdown ? " -s " : " -r ") + " -t " + setting.Timeout + " -f " + (!setting.Reason.ToString().Equals("") ? "-c \"" + setting.Reason.ToString().Replace("\"", "'") + "\"" : "");
                                 classInstance.InvokeMethod("Create", args, null);

                                 // A host counts once InvokeMethod returns without throwing.
                                 _foundHosts++;
                             }
                             catch (ManagementException e)
                             {
                                 // ManagementException is caught before the general handler, so
                                 // WMI connection failures get their own text followed by the
                                 // exception message.
                                 MessageBox.Show(Application.Current.MainWindow, LanguageResource.LanguageStrings.Common_Ip + ": " + x.IpAddress + "\t" + LanguageResource.LanguageStrings.Common_Pc + ": " + x.Hostname + "\n" + LanguageResource.LanguageStrings.Error_Wmi_Connection_Not_Established + e.Message, "Error",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
                             }
                             catch (UnauthorizedAccessException e)
                             {
                                 MessageBox.Show(Application.Current.MainWindow, LanguageResource.LanguageStrings.Common_Ip + ": " + x.IpAddress + "\t" + LanguageResource.LanguageStrings.Common_Pc + ": " + x.Hostname + "\n" + LanguageResource.LanguageStrings.Error_Wmi_Connection_Username_Password_Incorrect + e.Message, "Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                             }
                             catch (ArgumentException e)
                             {
                                 MessageBox.Show(Application.Current.MainWindow, LanguageResource.LanguageStrings.Common_Ip + ": " + x.IpAddress + "\t" + LanguageResource.LanguageStrings.Common_Pc + ": " + x.Hostname + "\n" + LanguageResource.LanguageStrings.Error_Wmi_Connection_Username_Not_Set + e.Message, "Error",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
                             }
                             catch (COMException e)
                             {
                                 MessageBox.Show(Application.Current.MainWindow, LanguageResource.LanguageStrings.Common_Ip + ": " + x.IpAddress + "\t" + LanguageResource.LanguageStrings.Common_Pc + ": " + x.Hostname + "\n" + LanguageResource.LanguageStrings.Error_Wmi_Connection_Pc_Name_Incorrect + e.Message, "Error",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
                             }
                             catch (Exception e)
                             {
                                 // Exceptions of any other type are only written to the console,
                                 // and the host is not counted.
                                 Console.WriteLine(e);
                             }
                         }
                        ));

                    // If no host was reached, no toast is shown, and the counter is already zero.
                    if (_foundHosts == 0)
                    {
                        return;
                    }

                    _toast.ShowNotification(title, 
                        _foundHosts == 1 ? string.Format(LanguageResource.LanguageStrings.Toast_Message_Command_Sent_To_Host, title.ToLower())
                            : string.Format(LanguageResource.LanguageStrings.Toast_Message_Command_Sent_To_Hosts, title.ToLower(), _selectedItems.Count),
                        3000);

                    // The counter is a field shared across calls, so it is reset here for the next
                    // run.
                    _foundHosts = 0;
                }
                else
                {
                    // Any answer other than Yes, including closing the dialog, shows the cancelled
                    // toast.
                    _toast.ShowNotification(LanguageResource.LanguageStrings.MessageWindow_Title_Cancelled,
                    LanguageResource.LanguageStrings.MessageWindow_Message_Action_Cancelled,
                    3000);
                }
            }
            catch (Exception e)
            {
                // The method is async void, so no caller awaits it; this catch stops an escaping
                // exception from reaching the dispatcher.
                Console.WriteLine(e);
            }
        }
    }
}
