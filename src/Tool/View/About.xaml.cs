/*
 * Fills the Version control with the executing assembly's version when the window opens.
 */
using System.Reflection;
using System.Windows;

namespace WakeOnLan.Tool.View;

public partial class About : Window
{
	public About()
	{
		InitializeComponent();
		Version.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
	}
}
