/*
 * Code-behind for a page that only loads its markup.
 */
using System.Windows.Controls;

namespace WakeOnLan.Tool.View;

public partial class GeneralPage : Page
{
	public GeneralPage()
	{
		InitializeComponent();
	}
}
