using System.Net.NetworkInformation;
using System.Net.Sockets;
using IpE.Class;

namespace IpE.Tests;

// One class, so that the tests that change the stand-in's adapters never run beside those that read
// them. Changes go to the loopback adapter, which GetNetworkInterfaces never lists.
public class NicHelperTests
{
    /// <summary>
    /// Read once, so every test compares against one snapshot of the machine's adapters.
    /// </summary>
    private static readonly NetworkInterface[] AllNics = NetworkInterface.GetAllNetworkInterfaces();

    private static readonly string LoopbackName =
        AllNics.First(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback).Description;

    private static bool IsIpv4(System.Net.IPAddress address) => address.AddressFamily == AddressFamily.InterNetwork;

    [Fact]
    public void GetNetworkInterfacesListsUpEthernetAndWirelessAdaptersWithHardwareAddress()
    {
        // Order is kept, so the equality below also checks that NicHelper lists adapters in the
        // system's order.
        var expected = AllNics.Where(nic => nic.OperationalStatus == OperationalStatus.Up
                                            && nic.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211
                                            && nic.GetPhysicalAddress().GetAddressBytes().Length != 0)
            .Select(nic => nic.Id);

        var listed = NicHelper.GetNetworkInterfaces().Select(nic => nic.Id).ToList();

        // Without this, two empty sequences would pass the equality check.
        Assert.NotEmpty(listed);
        Assert.Equal(expected, listed);
    }

    [Fact]
    public void GetAdapterDetailsShowsAListedAdaptersIpv4Settings()
    {
        // Assumes the first listed adapter has an IPv4 address and an IPv4 gateway; otherwise one
        // of the First calls throws.
        var nic = NicHelper.GetNetworkInterfaces().First();
        var properties = nic.GetIPProperties();
        var unicast = properties.UnicastAddresses.First(a => IsIpv4(a.Address));

        var details = NicHelper.GetAdapterDetails(nic.Description);

        Assert.Equal(unicast.Address.ToString(), details.IpAddress);
        Assert.Equal(unicast.IPv4Mask.ToString(), details.SubnetMask);
        Assert.Equal(properties.GatewayAddresses.First(g => IsIpv4(g.Address)).Address.ToString(), details.Gateway);
        Assert.Equal(properties.DnsAddresses.Where(IsIpv4).Select(a => a.ToString()), details.DnsServers);
    }

    [Fact]
    public void SavingManualSettingsReadsBackAddressMaskGatewayAndDnsInOrder()
    {
        NicHelper.SetStaticIP(LoopbackName, "192.0.2.10", "255.255.255.0", "192.0.2.1");
        NicHelper.SetDNS(LoopbackName, new[] { "198.51.100.2", "198.51.100.1" });

        var details = NicHelper.GetAdapterDetails(LoopbackName);

        Assert.False(details.IsDhcp);
        Assert.Equal("192.0.2.10", details.IpAddress);
        Assert.Equal("255.255.255.0", details.SubnetMask);
        Assert.Equal("192.0.2.1", details.Gateway);
        // The servers were given with .2 before .1, so a reordered list would fail here.
        Assert.Equal(new[] { "198.51.100.2", "198.51.100.1" }, details.DnsServers);
    }

    [Fact]
    public void SavingAnAddressThatWmiRejectsThrowsAndLeavesTheAdapterUnchanged()
    {
        var before = Describe(NicHelper.GetAdapterDetails(LoopbackName));

        Assert.Throws<System.Management.ManagementException>(() =>
            NicHelper.SetStaticIP(LoopbackName, "192.0.2.256", "255.255.255.0", "192.0.2.99"));

        // Comparing every field also shows that neither the mask nor the gateway was written.
        Assert.Equal(before, Describe(NicHelper.GetAdapterDetails(LoopbackName)));
    }

    [Fact]
    public void SavingAutomaticTurnsDhcpOnAndKeepsDnsServers()
    {
        NicHelper.SetStaticIP(LoopbackName, "192.0.2.20", "255.255.255.0", "192.0.2.1");
        NicHelper.SetDNS(LoopbackName, new[] { "198.51.100.3" });

        NicHelper.SetDynamicIP(LoopbackName);
        var details = NicHelper.GetAdapterDetails(LoopbackName);

        Assert.True(details.IsDhcp);
        Assert.Equal(new[] { "198.51.100.3" }, details.DnsServers);
    }

    // The rules the jobs rest on.

    [Fact]
    public void NameThatMatchesNoAdapterChangesNothingAndReadsNotFound()
    {
        const string unknown = "No such adapter";
        var before = AllNics.Select(nic => Describe(NicHelper.GetAdapterDetails(nic.Description))).ToList();

        NicHelper.SetStaticIP(unknown, "192.0.2.30", "255.255.255.0", "192.0.2.1");
        NicHelper.SetDNS(unknown, new[] { "198.51.100.4" });
        NicHelper.SetDynamicIP(unknown);

        Assert.Equal(before, AllNics.Select(nic => Describe(NicHelper.GetAdapterDetails(nic.Description))));
        // Expected: DHCP false, "Not Found" for the address, "N/A" for mask and gateway, and no
        // DNS servers after the final bar.
        Assert.Equal("False|Not Found|N/A|N/A|", Describe(NicHelper.GetAdapterDetails(unknown)));
    }

    [Fact]
    public void AdapterWithoutGatewayReadsZeroAddress()
    {
        // First throws if every non-loopback adapter has an IPv4 gateway.
        var nic = AllNics.First(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                       && !nic.GetIPProperties().GatewayAddresses.Any(g => IsIpv4(g.Address)));

        Assert.Equal("0.0.0.0", NicHelper.GetAdapterDetails(nic.Description).Gateway);
    }

    /// <summary>
    /// Flattens all fields into one string, so a single equality compares whole adapters; DNS
    /// servers are joined by commas.
    /// </summary>
    private static string Describe(NicHelper.AdapterDetails details) =>
        $"{details.IsDhcp}|{details.IpAddress}|{details.SubnetMask}|{details.Gateway}|{string.Join(',', details.DnsServers)}";
}
