/*
 * Tests that WakeOnLanPageModel setters save straight to Settings.json. An out-of-range port is
 * capped at 65535, a non-numeric one leaves the value unchanged, and a new instance reads the
 * saved mode back.
 */
using WakeOnLan.Tool.View.PageModel;
using Xunit;

namespace WakeOnLan.Tests;

public class WakeOnLanPageModelTests
{
    [Fact]
    public void PortIsCappedAndLettersAreIgnored()
    {
        TestSettings.Write();
        var page = new WakeOnLanPageModel { Port = "70000" };

        page.Port = "abc";

        Assert.Equal("65535", page.Port);
        Assert.Equal("65535", (string)TestSettings.Read()["WakeOnLan"]["Port"]);
    }

    [Fact]
    public void TransmissionModeIsSavedAsWakeOnLanMode()
    {
        TestSettings.Write();

        new WakeOnLanPageModel().TransmissionMode = "D";

        Assert.Equal("D", (string)TestSettings.Read()["WakeOnLan"]["Mode"]);
        Assert.Equal("D", new WakeOnLanPageModel().TransmissionMode);
    }
}
