/*
 * Chooses which settings page to show from the item picked in the settings list. ExecuteChangePage
 * compares the item's displayed text with localized captions and sets CurrentPage to a XAML page
 * path, raising a change notification. Restart and Shutdown share one page and differ only in the
 * Option they set on the shared ShutdownRestartPageModel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MvvmFoundation;
using WakeOnLan.LanguageResource;
using WakeOnLan.Tool.View.PageModel;

namespace WakeOnLan.Tool.ViewModel
{
    internal class SettingsViewModel : ObservableObject
    {
        private string _currentPage;
        private ListBoxItem _selectedPage;

        public string CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }

        public ListBoxItem SelectedPage
        {
            get => _selectedPage;
            set
            {
                _selectedPage = value;
                RaisePropertyChanged("SelectedPage");
            }
        }

        public ICommand ChangePage => new RelayCommand(ExecuteChangePage);

        private void ExecuteChangePage()
        {
            // The shared page model instance is fetched up front so either the Restart or the
            // Shutdown branch can set its mode.
            var shutdownRestart = ShutdownRestartPageModel.Instance;
            // Matching is on the displayed text, so Content must be a string; null content or an
            // unknown caption falls through to the General page.
            if ((string) SelectedPage.Content == LanguageStrings.SettingsView_Listitem_General)
                CurrentPage = "Page/GeneralPage.xaml";
            else if ((string) SelectedPage.Content == LanguageStrings.SettingsView_Listitem_Deep)
                CurrentPage = "Page/DeepScanPage.xaml";
            else if ((string) SelectedPage.Content == LanguageStrings.Common_Wake)
                CurrentPage = "Page/WakeOnLanPage.xaml";
            else if ((string) SelectedPage.Content == LanguageStrings.Common_Restart)
            {
                // Option is set before CurrentPage so the shared page model already holds the mode
                // when the page change is announced.
                shutdownRestart.Option = "Restart";
                CurrentPage = "Page/ShutdownRestartPage.xaml";
            }
            else if ((string) SelectedPage.Content == LanguageStrings.Common_Shutdown)
            {
                shutdownRestart.Option = "Shutdown";
                CurrentPage = "Page/ShutdownRestartPage.xaml";
            }
            else
                CurrentPage = "Page/GeneralPage.xaml";
        }
    }
}
