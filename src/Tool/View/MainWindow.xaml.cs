/*
 * Copies the grid's selection into the view model and lets the view model cancel closing; Exit
 * goes through Close, so that check also runs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WakeOnLan.Tool.Interfaces;
using WakeOnLan.Tool.ViewModel;

namespace WakeOnLan.Tool.View;

public partial class MainWindow : Window
{
	public MainWindow()
	{
		InitializeComponent();
	}

	/// <summary>
	/// A new collection is assigned on each change, giving the view model a snapshot instead of the
	/// grid's live list.
	/// </summary>
	private void HostGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		((MainWindowViewModel)DataContext).SelectedItems = new ObservableCollection<object>(HostGrid.SelectedItems.Cast<object>());
	}

	private void Window_OnClosing(object sender, CancelEventArgs e)
	{
		if (DataContext is IClosing closing && !closing.OnClosing())
			e.Cancel = true;
	}

	private void Exit_OnClick(object sender, RoutedEventArgs e)
	{
		Close();
	}
}
