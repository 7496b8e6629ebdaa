// Stand-in for WMI's Win32_NetworkAdapterConfiguration through System.Management, which works only
// on Windows; compiled into tests/IpE.Tests alone. Its instances are this machine's adapters as
// System.Net.NetworkInformation reports them. The methods change those instances in memory for the
// life of the process and never touch the machine's real network configuration.
using System.Buffers.Binary;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management;

public class ManagementBaseObject
{
    internal readonly Dictionary<string, object> Properties = new();

    public object this[string propertyName]
    {
        get => Properties.TryGetValue(propertyName, out var value) ? value : null;
        set => Properties[propertyName] = value;
    }
}

public class InvokeMethodOptions
{
}

public class ManagementException : Exception
{
    public ManagementException(string message) : base(message)
    {
    }
}

public class ManagementObject : ManagementBaseObject
{
    public ManagementBaseObject GetMethodParameters(string methodName) => new();

    public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
    {
        // WMI's codes for a rejected value: 70 invalid IP address, 66 invalid subnet mask, 71 invalid
        // gateway. The adapter is left as it was.
        uint returnValue = 0;
        switch (methodName)
        {
            case "EnableStatic":
                returnValue = !AllValid(inParameters["IPAddress"], IsAddress) ? 70u : !AllValid(inParameters["SubnetMask"], IsMask) ? 66u : 0u;
                if (returnValue == 0)
                {
                    this["IPAddress"] = inParameters["IPAddress"];
                    this["IPSubnet"] = inParameters["SubnetMask"];
                    this["DHCPEnabled"] = false;
                }
                break;
            case "SetGateways":
                returnValue = AllValid(inParameters["DefaultIPGateway"], IsAddress) ? 0u : 71u;
                if (returnValue == 0)
                {
                    this["DefaultIPGateway"] = inParameters["DefaultIPGateway"];
                }
                break;
            case "SetDNSServerSearchOrder":
                // A null order goes back to the servers DHCP gives; none are known here.
                returnValue = AllValid(inParameters["DNSServerSearchOrder"] ?? Array.Empty<string>(), IsAddress) ? 0u : 70u;
                if (returnValue == 0)
                {
                    this["DNSServerSearchOrder"] = inParameters["DNSServerSearchOrder"];
                }
                break;
            case "EnableDHCP":
                this["DHCPEnabled"] = true;
                break;
            default:
                throw new NotSupportedException(methodName);
        }

        var outParameters = new ManagementBaseObject();
        outParameters["ReturnValue"] = returnValue;
        return outParameters;
    }

    private static bool AllValid(object values, Func<string, bool> isValid) => values is string[] strings && strings.All(isValid);

    private static bool IsAddress(string text) =>
        text.Split('.').Length == 4 && IPAddress.TryParse(text, out var address) && address.AddressFamily == AddressFamily.InterNetwork;

    // A mask is a run of one bits followed only by zero bits.
    private static bool IsMask(string text)
    {
        if (!IsAddress(text))
        {
            return false;
        }

        uint inverted = ~BinaryPrimitives.ReadUInt32BigEndian(IPAddress.Parse(text).GetAddressBytes());
        return (inverted & (inverted + 1)) == 0;
    }

    public object InvokeMethod(string methodName, object[] args) => InvokeMethod(methodName, null, null)["ReturnValue"];
}

public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly IEnumerable<ManagementObject> instances;

    internal ManagementObjectCollection(IEnumerable<ManagementObject> instances) => this.instances = instances;

    public IEnumerator GetEnumerator() => instances.GetEnumerator();

    public void Dispose()
    {
    }
}

public class ManagementClass : IDisposable
{
    // Read once and shared, so that a change made through one instance is seen by every later one.
    private static readonly Lazy<List<ManagementObject>> Adapters = new(ReadAdapters);

    private readonly string path;

    public ManagementClass(string path) => this.path = path;

    public ManagementObjectCollection GetInstances()
    {
        if (path != "Win32_NetworkAdapterConfiguration")
        {
            throw new NotSupportedException(path);
        }

        return new ManagementObjectCollection(Adapters.Value);
    }

    public void Dispose()
    {
    }

    private static List<ManagementObject> ReadAdapters()
    {
        var adapters = new List<ManagementObject>();
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().DistinctBy(nic => nic.Description))
        {
            var properties = nic.GetIPProperties();
            var unicast = properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToList();
            var adapter = new ManagementObject();
            adapter["Description"] = nic.Description;
            // Only Windows reports whether DHCP is on; elsewhere the adapter counts as static.
            adapter["DHCPEnabled"] = OperatingSystem.IsWindows() && nic.Supports(NetworkInterfaceComponent.IPv4)
                && properties.GetIPv4Properties().IsDhcpEnabled;
            adapter["IPAddress"] = Ipv4Strings(unicast.Select(a => a.Address));
            adapter["IPSubnet"] = Ipv4Strings(unicast.Select(a => a.IPv4Mask));
            adapter["DefaultIPGateway"] = Ipv4Strings(properties.GatewayAddresses.Select(g => g.Address));
            adapter["DNSServerSearchOrder"] = Ipv4Strings(properties.DnsAddresses);
            adapters.Add(adapter);
        }

        return adapters;
    }

    // WMI gives null, not an empty array, for an adapter that has no such address.
    private static string[] Ipv4Strings(IEnumerable<IPAddress> addresses)
    {
        var strings = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray();
        return strings.Length == 0 ? null : strings;
    }
}
