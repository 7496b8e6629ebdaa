/*
 * Lists active Ethernet and Wi-Fi adapters, and reads or changes one adapter's address settings
 * through WMI's Win32_NetworkAdapterConfiguration class. The setters and the reader scan every
 * configuration instance and act on the first one whose Description equals the given string. The
 * static-address and DNS setters throw a ManagementException when WMI reports a ReturnValue above
 * 1. The reader turns missing values into defaults and returns them as an AdapterDetails value.
 */
using System.Management;
using System.Net.NetworkInformation;

namespace IpE.Class;

public static class NicHelper
{
    public static List<NetworkInterface> GetNetworkInterfaces()
    {
        // An adapter is kept only if it is Ethernet or Wi-Fi, is operationally up and reports a
        // non-empty physical address.
        List<NetworkInterface> nics = NetworkInterface.GetAllNetworkInterfaces().
            Where(nic => ((nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                           || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                         && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                         && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                         && nic.OperationalStatus == OperationalStatus.Up
                         && nic.GetPhysicalAddress().GetAddressBytes().Length != 0).ToList();
        // The caller always gets a list, never null, and it is empty when no adapter qualifies.
        return nics is null || nics.Count < 1 ? new List<NetworkInterface>() : nics;
    }

    /// <summary>
    /// Setting the interface to Static and specifying a IP, a mask and Gateway address.
    /// </summary>
    public static void SetStaticIP(string adapterName, string ip, string mask, string gateway)
    {
        using var moClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
        using var instances = moClass.GetInstances();
        foreach (ManagementObject mo in instances)
        {
            // The match is exact and case-sensitive on the WMI Description, not on the adapter's
            // connection name.
            if (mo["Description"].ToString() != adapterName)
            {
                continue;
            }

            // Static IP
            var newIP = mo.GetMethodParameters("EnableStatic");
            newIP["IPAddress"] = new[] { ip };
            newIP["SubnetMask"] = new[] { mask };
            // The address and mask are set before the gateway. WMI reports a rejected value only
            // in ReturnValue, where 0 and 1 mean success, so anything else is thrown.
            var result = mo.InvokeMethod("EnableStatic", newIP, null);
            if ((uint)result["ReturnValue"] > 1)
            {
                throw new ManagementException("EnableStatic returned " + result["ReturnValue"]);
            }

            // Gateway
            var newGate = mo.GetMethodParameters("SetGateways");
            newGate["DefaultIPGateway"] = new[] { gateway };
            result = mo.InvokeMethod("SetGateways", newGate, null);
            if ((uint)result["ReturnValue"] > 1)
            {
                throw new ManagementException("SetGateways returned " + result["ReturnValue"]);
            }
            // The loop stops after the first match. If no description matches, the method returns
            // without changing anything and without an error.
            break;
        }
    }

    public static void SetDNS(string adapterName, string[] dnsServers)
    {
        using var moClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
        using var instances = moClass.GetInstances();
        foreach (ManagementObject mo in instances)
        {
            if (mo["Description"].ToString() != adapterName)
            {
                continue;
            }

            var newDns = mo.GetMethodParameters("SetDNSServerSearchOrder");
            // The whole array is passed, and its order becomes the DNS server search order.
            newDns["DNSServerSearchOrder"] = dnsServers;
            var result = mo.InvokeMethod("SetDNSServerSearchOrder", newDns, null);
            if ((uint)result["ReturnValue"] > 1)
            {
                throw new ManagementException("SetDNSServerSearchOrder returned " + result["ReturnValue"]);
            }
            break;
        }
    }

    public static void SetDynamicIP(string adapterName)
    {
        using var moClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
        using var instances = moClass.GetInstances();
        foreach (ManagementObject mo in instances)
        {
            if (mo["Description"].ToString() != adapterName)
            {
                continue;
            }

            // EnableDHCP is called without parameters and its result is discarded, so only
            // exceptions from the call itself reach the caller.
            mo.InvokeMethod("EnableDHCP", null);
            break;
        }
    }

    public static AdapterDetails GetAdapterDetails(string adapterDescription)
    {
        using var moClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
        foreach (ManagementObject moInstance in moClass.GetInstances())
        {
            if (moInstance["Description"]?.ToString() == adapterDescription)
            {
                bool isDhcp = (bool)moInstance["DHCPEnabled"];
                string[] ipAddresses = (string[])moInstance["IPAddress"];
                string[] subnetMasks = (string[])moInstance["IPSubnet"];
                string[] gateways = (string[])moInstance["DefaultIPGateway"];
                string[] dnsServers = (string[])moInstance["DNSServerSearchOrder"];

                return new AdapterDetails(
                    IsDhcp: isDhcp,
                    IpAddress: ipAddresses?.FirstOrDefault() ?? "0.0.0.0",
                    SubnetMask: subnetMasks?.FirstOrDefault() ?? "0.0.0.0",
                    Gateway: gateways?.FirstOrDefault() ?? "0.0.0.0",
                    DnsServers: dnsServers ?? Array.Empty<string>()
                );
            }
        }

        // When no adapter matches, the fields hold display text such as "Not Found" rather than
        // addresses.
        return new AdapterDetails
        {
            IsDhcp = false,
            IpAddress = "Not Found",
            SubnetMask = "N/A",
            Gateway = "N/A",
            DnsServers = Array.Empty<string>()
        };
    }

    /// <summary>
    /// Record-struct equality compares fields by value, but DnsServers compares by array reference.
    /// </summary>
    public record struct AdapterDetails(bool IsDhcp, string IpAddress, string SubnetMask, string Gateway, string[] DnsServers);
}
