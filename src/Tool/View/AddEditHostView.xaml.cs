/*
 * Lets the data context veto closing: if it implements IClosing and OnClosing returns false, the
 * window stays open.
 */
using System.ComponentModel;
using System.Windows;
using WakeOnLan.Tool.Interfaces;

namespace WakeOnLan.Tool.View;

public partial class AddEditHostView : Window, ICloseable
{
	public AddEditHostView()
	{
		InitializeComponent();
	}

	private void Window_OnClosing(object sender, CancelEventArgs e)
	{
		if (DataContext is IClosing closing && !closing.OnClosing())
			e.Cancel = true;
	}
}
