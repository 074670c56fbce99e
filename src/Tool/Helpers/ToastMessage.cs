using System.Drawing;
using System.Windows.Forms;

namespace WakeOnLan.Tool.Helpers;

/// <summary>
/// A short notification that goes away by itself: a balloon of a tray icon.
/// </summary>
public class ToastMessage
{
	private readonly NotifyIcon _notifyIcon = new NotifyIcon { Icon = SystemIcons.Information };

	public ToastMessage()
	{
		_notifyIcon.BalloonTipClosed += (sender, e) => _notifyIcon.Visible = false;
	}

	public void ShowNotification(string title, string message, int milliseconds)
	{
		_notifyIcon.Visible = true;
		_notifyIcon.ShowBalloonTip(milliseconds, title, message, ToolTipIcon.Info);
	}
}
