/*
 * Code-behind for a page whose sole step is loading its markup.
 */
using System.Windows.Controls;

namespace WakeOnLan.Tool.View;

public partial class WakeOnLanPage : Page
{
	public WakeOnLanPage()
	{
		InitializeComponent();
	}
}
