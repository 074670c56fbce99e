/*
 * Tests startup behaviour through Settings.json, which the settings-dependent tests rewrite from
 * the shipped copy before acting. The language setting must drive CurrentUICulture and the
 * localized strings, and an unknown one must fall back to German and be saved. The settings check
 * must pass the shipped file and fail once a single required key is removed.
 */
using System.Globalization;
using WakeOnLan.LanguageResource;
using Newtonsoft.Json.Linq;
using WakeOnLan.LanguageUtils;
using Xunit;

namespace WakeOnLan.Tests;

public class StartTests
{
    [Fact]
    public void LanguageFromSettingsSetsTheUiCulture()
    {
        TestSettings.Write(s => s["General"]["Language"] = "fr");

        WpfLanguageDefiner.Instance.SetCurrentLanguage();

        Assert.Equal("fr", CultureInfo.CurrentUICulture.Name);
    }

    [Fact]
    public void UnknownLanguageFallsBackToGermanAndIsSaved()
    {
        TestSettings.Write(s => s["General"]["Language"] = "xx");

        WpfLanguageDefiner.Instance.SetCurrentLanguage();

        Assert.Equal("de", CultureInfo.CurrentUICulture.Name);
        Assert.Equal("de", (string)TestSettings.Read()["General"]["Language"]);
    }

    [Theory]
    [InlineData("de", "Einstellungen")]
    [InlineData("en", "Settings")]
    public void StringsComeInTheChosenLanguage(string language, string settingsTitle)
    {
        TestSettings.Write(s => s["General"]["Language"] = language);

        WpfLanguageDefiner.Instance.SetCurrentLanguage();

        Assert.Equal(settingsTitle, LanguageStrings.SettingsView_Title);
    }

    [Fact]
    public void ConfirmationsNameTheActionAndTheCountInEveryLanguage()
    {
        foreach (var language in new[] { "en", "de", "fr", "it", "es", "sv" })
        {
            var culture = CultureInfo.GetCultureInfo(language);
            // The culture argument reads each translation straight from the ResourceManager, so
            // this loop needs no settings change. string.Format throws FormatException if a
            // translation uses an index beyond the arguments given.
            var one = string.Format(LanguageStrings.ResourceManager.GetString("MessageWindow_Message_Want_To_Host", culture), "wake");
            var many = string.Format(LanguageStrings.ResourceManager.GetString("MessageWindow_Message_Want_To_Hosts", culture), "wake", 7);

            // The quotes are part of the check, so every translation must wrap the action in
            // single quotes, and the plural one must also show the count.
            Assert.Contains("'wake'", one);
            Assert.Contains("'wake'", many);
            Assert.Contains("7", many);
        }
    }

    [Fact]
    public void ShippedSettingsPassTheCheck()
    {
        TestSettings.Write();

        Assert.True(SettingsJsonValidation.CheckIfSettingsJsonIsCorrect());
    }

    [Theory]
    [InlineData("Restart", "Reason")]
    [InlineData("GridColumnSearch", "Status")]
    public void SettingsLackingAKeyFailTheCheck(string section, string key)
    {
        TestSettings.Write(s => ((JObject)s[section]).Remove(key));

        Assert.False(SettingsJsonValidation.CheckIfSettingsJsonIsCorrect());
    }
}
