namespace WakeOnLan.Tool.Interfaces
{
  /// <summary>
  /// IClosing.
  /// </summary>
  public interface IClosing
  {
    /// <summary>
    /// OnClosing.
    /// </summary>
    /// <returns>Returns whether application should close or not.</returns>
    bool OnClosing();
  }
}
