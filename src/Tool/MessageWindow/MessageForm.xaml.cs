/*
 * Dialog whose buttons map their Tag to Result before closing; the caller reads Result after the
 * window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WakeOnLan.Tool.MessageWindow;

public partial class MessageForm : Window
{
	public MessageBoxResult Result;

	public MessageForm()
	{
		InitializeComponent();
	}

	private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
	{
		switch (((Button)sender).Tag as string)
		{
			case "yes":
				Result = MessageBoxResult.Yes;
				break;
			case "no":
				Result = MessageBoxResult.No;
				break;
			// Any other or missing Tag counts as Cancel.
			default:
				Result = MessageBoxResult.Cancel;
				break;
		}

		Close();
	}

	/// <summary>
	/// Escape closes without setting Result, so it stays MessageBoxResult.None.
	/// </summary>
	private void MessageForm_OnKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Escape)
			return;
		Close();
	}
}
