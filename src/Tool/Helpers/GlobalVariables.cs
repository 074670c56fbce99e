namespace WakeOnLan.Tool.Helpers
{
  /// <summary>
  /// GlobalVariables class.
  /// </summary>
  public static class GlobalVariables
  {
    /// <summary>
    /// Relative path, so file APIs resolve it against the current working directory.
    /// </summary>
    public const string SettingsPath = "Settings.json";
  }
}
