/*
 * Code-behind for a page whose only work is loading its markup.
 */
using System.Windows.Controls;

namespace WakeOnLan.Tool.View;

public partial class DeepScanPage : Page
{
	public DeepScanPage()
	{
		InitializeComponent();
	}
}
