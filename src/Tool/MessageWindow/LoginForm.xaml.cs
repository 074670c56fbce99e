/*
 * Dialog that fills its fields from the DeepScan section of Settings.json and records whether the
 * user confirmed. The settings are read before the constructor runs, and the caller checks
 * Continue once the window has closed.
 */
using System.Windows;
using System.IO;
using System.Windows.Controls;
using Newtonsoft.Json;
using WakeOnLan.Tool.Helpers;

namespace WakeOnLan.Tool.MessageWindow;

public partial class LoginForm : Window
{
	public bool Continue;
	/// <summary>
	/// Runs before the constructor; a missing or unreadable Settings.json throws here, before the
	/// window is shown.
	/// </summary>
	private readonly dynamic _deserializedSettings = JsonConvert.DeserializeObject(File.ReadAllText("Settings.json"));

	public LoginForm()
	{
		InitializeComponent();
		UserCred.IsChecked = (bool)_deserializedSettings.DeepScan.UseDifferentUser;
		Username.Text = _deserializedSettings.DeepScan.Username.ToString();
		Password.Text = StringCipher.Decrypt(_deserializedSettings.DeepScan.Password.ToString(), _deserializedSettings.DeepScan.Username.ToString());
		Domain.Text = _deserializedSettings.DeepScan.Domain.ToString();
	}

	private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
	{
		Continue = true;
		Close();
	}
}
