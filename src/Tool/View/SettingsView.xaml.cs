/*
 * Opens on the first page; each change in the page list runs the view model's ChangePage command
 * with no parameter.
 */
using System.Windows;
using System.Windows.Controls;
using WakeOnLan.Tool.ViewModel;

namespace WakeOnLan.Tool.View;

public partial class SettingsView : Window
{
	public SettingsView()
	{
		InitializeComponent();
		PageList.SelectedIndex = 0;
	}

	private void PageList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		((SettingsViewModel)DataContext).ChangePage.Execute(null);
	}
}
