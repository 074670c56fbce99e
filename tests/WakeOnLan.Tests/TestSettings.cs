using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WakeOnLan.Tests;

/// <summary>
/// Writes ./Settings.json (which every class reads) from the shipped one, changed as a test needs.
/// </summary>
internal static class TestSettings
{
    public static JObject Write(Action<JObject> change = null)
    {
        // Each test starts again from the shipped copy, so no earlier change carries over.
        var settings = JObject.Parse(File.ReadAllText(Path.Combine("Shipped", "Settings.json")));
        change?.Invoke(settings);
        File.WriteAllText("Settings.json", settings.ToString());
        return settings;
    }

    public static JObject Read() => JObject.Parse(File.ReadAllText("Settings.json"));
}
