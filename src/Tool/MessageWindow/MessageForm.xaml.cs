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
		string str = ((Button)sender).Tag as string;
		MessageBoxResult messageBoxResult;
		switch (str)
		{
			case "yes":
				messageBoxResult = MessageBoxResult.Yes;
				break;
			case "no":
				messageBoxResult = MessageBoxResult.No;
				break;
			default:
				messageBoxResult = MessageBoxResult.Cancel;
				break;
		}

		Result = messageBoxResult;
		Close();
	}

	private void MessageForm_OnKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Escape)
			return;
		Close();
	}
}
