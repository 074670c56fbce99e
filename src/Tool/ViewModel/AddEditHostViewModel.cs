/*
 * Drives the dialog for adding or editing a host. SelectedHostCopy holds a JSON snapshot of the
 * host as last saved, and every check compares it with a fresh serialization of SelectedHost. Save
 * and Reset are enabled only while the two differ. Save refreshes the snapshot, Reset copies the
 * snapshot back onto the live host, and OnClosing asks before discarding differences.
 */
using System.Windows;
using System.Windows.Input;
using MvvmFoundation;
using Newtonsoft.Json;
using WakeOnLan.LanguageResource;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.Model;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.MessageWindow;

namespace WakeOnLan.Tool.ViewModel
{
    internal class AddEditHostViewModel : ObservableObject, IClosing
    {
        private Host _selectedHost;
        private string _buttonText;
        private string _windowTitle = "";
        private readonly ToastMessage _toast = new ToastMessage();

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                RaisePropertyChanged("WindowTitle");
            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                RaisePropertyChanged("ButtonText");
            }
        }

        public Host SelectedHost
        {
            get => _selectedHost;
            set
            {
                _selectedHost = value;
                RaisePropertyChanged("SelectedHost");
            }
        }

        public bool IsSaved { get; set; }

        public string SelectedHostCopy { get; set; }

        /// <summary>
        /// A new command object is built on every read of the property.
        /// </summary>
        public ICommand Save => new RelayCommand<object>(ExecuteSave, CanSave);

        private bool CanSave(object window)
        {
            // Comparing serialized strings means a change to any serialized property of the host
            // enables Save.
            return JsonConvert.SerializeObject(SelectedHost) != SelectedHostCopy;
        }

        private void ExecuteSave(object view)
        {
            var win = view as ICloseable;
            // Refreshing the snapshot first disables Save and Reset and stops OnClosing from
            // prompting for changes that are now saved.
            SelectedHostCopy = JsonConvert.SerializeObject(SelectedHost);
            IsSaved = true;
            // ButtonText chooses the mode: the Save caption keeps the window open and shows a
            // saved toast, and the Add caption closes it. Any other caption still marks the host
            // saved but shows nothing.
            if (ButtonText == LanguageStrings.Common_Save)
                _toast.ShowNotification(LanguageStrings.Toast_Title_Saved,
                    LanguageStrings.Toast_Message_Host_Saved, 3000);
            else if (ButtonText == LanguageStrings.AddEditView_Button_Add)
            {
                // If the view isn't ICloseable the window stays open, but the toast below is still
                // shown.
                win?.Close();
                _toast.ShowNotification(LanguageStrings.AddEditView_Title_Add,
                    LanguageStrings.Toast_Message_Host_Added, 3000);
            }
        }

        public ICommand Reset => new RelayCommand(ExecuteReset, CanReset);

        private bool CanReset()
        {
            return JsonConvert.SerializeObject(SelectedHost) != SelectedHostCopy;
        }

        private void ExecuteReset()
        {
            // Values are copied onto the existing instance rather than replacing it, so the object
            // already bound to the view keeps its identity.
            var saved = JsonConvert.DeserializeObject<Host>(SelectedHostCopy);
            SelectedHost.IpAddress = saved.IpAddress;
            SelectedHost.Hostname = saved.Hostname;
            SelectedHost.MacAddress = saved.MacAddress;
            SelectedHost.Domain = saved.Domain;
            SelectedHost.Comment = saved.Comment;

            // Raised by hand so bindings on SelectedHost re-read the restored fields.
            RaisePropertyChanged("SelectedHost");
        }

        public bool OnClosing()
        {
            // An unchanged host returns true at once, with no prompt.
            if (JsonConvert.SerializeObject(SelectedHost) == SelectedHostCopy) return true;

            // The don't-ask panel and Cancel button are hidden, leaving the user a plain decision
            // on discarding the edits.
            var dialog = new MessageForm
            {
                DontAskPanel = {Visibility = Visibility.Collapsed},
                Cancel = {Visibility = Visibility.Collapsed},
                Title = LanguageStrings.AddEditView_Message_Title_Discard,
                ContentBlock = {Text = LanguageStrings.AddEditView_Message_Discard_Changes},
                Owner = Application.Current.MainWindow
            };
            dialog.ShowDialog();

            // Only an explicit Yes returns true; any other dialog result returns false.
            if (dialog.Result == MessageBoxResult.Yes) return true;

            return false;
        }
    }
}
