/*
 * At startup, sets the UI language first so all later text is localized, then validates the
 * settings: invalid ones give a modal OK-only message and shut down, valid ones open MainWindow.
 */
using System.Windows;
using WakeOnLan.LanguageResource;
using WakeOnLan.LanguageUtils;
using WakeOnLan.Tool.MessageWindow;
using WakeOnLan.Tool.View;

namespace WakeOnLan;

public partial class App : Application
{
	private void App_OnStartup(object sender, StartupEventArgs e)
	{
		WpfLanguageDefiner.Instance.SetCurrentLanguage();

		if (!SettingsJsonValidation.CheckIfSettingsJsonIsCorrect())
		{
			new MessageForm
			{
				DontAskPanel = { Visibility = Visibility.Collapsed },
				Ok = { Visibility = Visibility.Visible },
				YesNoCancel = { Visibility = Visibility.Collapsed },
				Title = LanguageStrings.MessageWindow_Title_Settings_Invalid,
				ContentBlock = { Text = LanguageStrings.MessageWindow_Message_Settings_Invalid }
			}.ShowDialog();
			Shutdown();
			// Shutdown does not end this method, so the return is what keeps MainWindow from
			// opening.
			return;
		}

		new MainWindow().Show();
	}
}
