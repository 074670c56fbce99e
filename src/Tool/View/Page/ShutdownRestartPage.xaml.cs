/*
 * Page code-behind doing nothing beyond loading its markup.
 */
using System.Windows.Controls;

namespace WakeOnLan.Tool.View;

public partial class ShutdownRestartPage : Page
{
	public ShutdownRestartPage()
	{
		InitializeComponent();
	}
}
