using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using WakeOnLan.Tool.Helpers;
using WakeOnLan.Tool.Helpers.Extensions;
using WakeOnLan.Tool.Model;
using Xunit;

namespace WakeOnLan.Tests;

public class ModelAndHelpersTests
{
    [Fact]
    public void HostsFileKeepsEveryFieldAndId()
    {
        var hosts = new ObservableCollection<Host>
        {
            new Host { IpAddress = "10.0.0.5", Hostname = "pc1", MacAddress = "AA-BB-CC-DD-EE-FF", Domain = "corp.local", Status = "Online", Comment = "desk" },
            new Host { IpAddress = "10.0.0.6" }
        };

        GlobalMethods.SaveToJson(hosts, "hosts-test.json");
        var read = JsonConvert.DeserializeObject<ObservableCollection<Host>>(GlobalMethods.ReadFromJson("hosts-test.json"));

        // Each new Host gets its own Id, and the file round trip must keep it.
        Assert.NotEqual(hosts[0].Id, hosts[1].Id);
        Assert.Equal(JsonConvert.SerializeObject(hosts), JsonConvert.SerializeObject(read));
    }

    [Fact]
    public void MagicPacketArrivesOnTheConfiguredPort()
    {
        // Port 0 lets the system pick a free port.
        using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        receiver.Client.ReceiveTimeout = 5000;
        var port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
        // The sender reads its target port from the settings, so the test points it at the
        // listener.
        TestSettings.Write(s => s["WakeOnLan"]["Port"] = port.ToString());

        WakeUp.SendMagicPacket("01-23-45-67-89-AB", "127.0.0.1");

        var from = new IPEndPoint(IPAddress.Any, 0);
        var packet = receiver.Receive(ref from);
        var mac = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB };
        // Six 0xFF bytes, then the MAC 16 times: 6 + 16 * 6 = 102 bytes.
        Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)), packet);
        Assert.Equal(102, packet.Length);
    }

    [Fact]
    public void SearchIgnoresCaseAndExcludedColumns()
    {
        var office = new Host { IpAddress = "10.0.0.5", Hostname = "Office-PC" };
        var hosts = new[] { office, new Host { IpAddress = "10.0.0.6", Hostname = "lab" } };

        Assert.Equal(new[] { office }, hosts.SearchThroughCollection("office", new List<string> { nameof(Host.Id) }));
        // Excluded column names match regardless of case, so "hostname" hides Hostname.
        Assert.Empty(hosts.SearchThroughCollection("office", new List<string> { nameof(Host.Id), "hostname" }));
        // An empty search term returns every host.
        Assert.Equal(hosts, hosts.SearchThroughCollection("", new List<string>()));
    }

    [Fact]
    public void RangeCrossesAnOctet()
    {
        var range = RangeFinder.GetIpRange(IPAddress.Parse("10.1.0.254"), IPAddress.Parse("10.1.1.1"));

        // Both ends are included, and the range carries across the third octet.
        Assert.Equal(new[] { "10.1.0.254", "10.1.0.255", "10.1.1.0", "10.1.1.1" }, range);
    }

    [Fact]
    public void CredentialSurvivesEncryption()
    {
        var cipher = StringCipher.Encrypt("s3cret!", "admin");

        Assert.NotEqual("s3cret!", cipher);
        Assert.Equal("s3cret!", StringCipher.Decrypt(cipher, "admin"));
        // An empty string stays empty in both directions.
        Assert.Equal("", StringCipher.Encrypt("", "admin"));
        Assert.Equal("", StringCipher.Decrypt("", "admin"));
    }
}
