namespace WakeOnLan.Tool.Interfaces
{
  /// <summary>
  /// ICloseable.
  /// </summary>
  public interface ICloseable
  {
    /// <summary>
    /// Close.
    /// </summary>
    void Close();
  }
}
