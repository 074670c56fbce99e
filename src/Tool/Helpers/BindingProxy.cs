/*
 * Holds one object in a bindable Data dependency property, so XAML elements can bind through this
 * resource.
 */
using System.Windows;

namespace WakeOnLan.Tool.Helpers;

public class BindingProxy : Freezable
{
	public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));

	public object Data
	{
		get => GetValue(DataProperty);
		set => SetValue(DataProperty, value);
	}

	/// <summary>
	/// Freezable requires this override to make new instances when the proxy is cloned.
	/// </summary>
	protected override Freezable CreateInstanceCore() => new BindingProxy();
}
