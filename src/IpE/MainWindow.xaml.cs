/*
 * Lists the machine's network adapters, shows the IPv4 and DNS settings of the selected one, and
 * writes DHCP or static settings back through Class.NicHelper. On load, adapters fill the static
 * NICs collection and an active adapter is preselected. Each selection change runs GetNicDetails,
 * which passes the adapter's details to Set_NIC_Info to fill the text boxes and the shared
 * CurrentDNS list and to enable controls by mode. The DNS handlers edit CurrentDNS, and
 * SaveChanges_Click sends the fields and that list to NicHelper. Exceptions in loading, selection,
 * saving and window setup are caught and appended to LogHelper under a tag.
 */
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.System;
using WinUIEx;

namespace IpE
{
    public sealed partial class MainWindow : WindowEx
    {
        /// <summary>
        /// Static, so shared by every MainWindow instance; NicList_Loaded only appends to it and
        /// never clears it.
        /// </summary>
        internal static ObservableCollection<System.Net.NetworkInformation.NetworkInterface> NICs = new ObservableCollection<System.Net.NetworkInformation.NetworkInterface>();

        /// <summary>
        /// DNS servers of the selected adapter as currently edited: Set_NIC_Info refills it, the
        /// add and remove handlers change it, and a static save sends it in list order.
        /// </summary>
        internal static ObservableCollection<string> CurrentDNS = new ObservableCollection<string>();

        private bool CanBeSaved
        {
            get
            {
                if ((Ip.Text.Split('.').Length == 4) && (Gateway.Text.Split('.').Length == 4))
                {
                    return true;
                }
                return false;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it passes EditPanel to ThemeHelper, and named
            // elements exist only once the XAML is loaded.
            ConfigureWindow();
            Class.LogHelper.Append("APP_STARTED");
        }

        private void NicList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Populate NICs collection
                foreach (var nic in Class.NicHelper.GetNetworkInterfaces())
                {
                    NICs.Add(nic);
                }

                // Find active NIC
                var activeNic = NICs.FirstOrDefault(ni =>
                    ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                    ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                    ni.GetIPProperties().GatewayAddresses.Any());

                // Set selected item based on active NIC
                if (activeNic != null)
                {
                    // The adapter actually held in NicList.Items is found by matching Id rather
                    // than by assigning activeNic directly.
                    var match = NicList.Items.Cast<System.Net.NetworkInformation.NetworkInterface>()
                        .FirstOrDefault(i => i.Id == activeNic.Id);

                    if (match != null)
                    {
                        // Assigning SelectedItem raises NicList_SelectionChanged, which loads this
                        // adapter's details into the form.
                        NicList.SelectedItem = match;
                    }
                }
            }
            catch (Exception ex)
            {
                Class.LogHelper.Append("NIC_LIST_LOAD_ERROR:" + ex.ToString());
            }
        }

        /// <summary>
        /// Re-evaluates CanBeSaved on each edit, so Save turns on once Ip and Gateway both have
        /// four dot-separated parts.
        /// </summary>
        private void Fields_TextChanged(object sender, TextChangedEventArgs e)
        {
            SaveChanges.IsEnabled = CanBeSaved;
        }

        private void NicList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If AddedItems is empty, First() throws and control goes to the catch, which logs it.
            try
            {
                // Only proceed if there's a valid selection.
                if (e.AddedItems is not null && e.AddedItems.First() is System.Net.NetworkInformation.NetworkInterface selectedNic)
                {
                    // Start transition out
                    EditPanel.Opacity = 0;

                    // Retrieve and display the adapter's details.
                    GetNicDetails(NicDescription: selectedNic.Description);

                    // Fade back in after a delay.
                    var fadeInTask = new Task(async () =>
                    {
                        // The lambda runs on the thread pool, so after the 300 ms wait the UI
                        // cannot be touched directly.
                        await Task.Delay(300);
                        // EditPanel belongs to the UI thread, so the opacity change is queued to
                        // this window's dispatcher.
                        DispatcherQueue.TryEnqueue(() =>
                        {
                            EditPanel.Opacity = 1;
                        });
                    });

                    // Start schedules the work and returns at once; the handler does not wait for
                    // the fade-in.
                    fadeInTask.Start();
                }
                else
                {
                    // If nothing selected, hide edit panel
                    EditPanel.Opacity = 0;
                }
            }
            catch (Exception ex)
            {
                Class.LogHelper.Append("NIC_SELECTION_CHANGE_ERROR:" + ex.ToString());
            }
        }

        private void AssignmentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips changes raised before EditPanel has loaded.
            if (this.EditPanel.IsLoaded)
            {
                // Index 0 means DHCP and 1 static; with null details only the enabled state
                // changes, so typed values stay in the boxes.
                Set_NIC_Info(IsDhcp: AssignmentMode.SelectedIndex == 0, adapterDetails: null);
            }
        }

        private void SaveChanges_Click(object sender, RoutedEventArgs e)
        {
            // With no adapter selected the click does nothing.
            if (NicList.SelectedItem is System.Net.NetworkInformation.NetworkInterface Nic)
            {
                try
                {
                    // Change address
                    if (AssignmentMode.SelectedIndex == 0)
                    {
                        Class.NicHelper.SetDynamicIP(Nic.Description);
                        // The DNS list cannot be edited in this mode, so a null search order hands
                        // the DNS servers back to DHCP as well.
                        Class.NicHelper.SetDNS(Nic.Description, null);
                        // Reloads the details so the form shows what DHCP assigned; the static
                        // branch keeps the typed values on screen.
                        GetNicDetails(Nic.Description);
                    }
                    else
                    {
                        Class.NicHelper.SetStaticIP(Nic.Description, Ip.Text, SubnetMask.Text, Gateway.Text);
                        // ToArray passes CurrentDNS in its displayed order as the search order.
                        Class.NicHelper.SetDNS(Nic.Description, CurrentDNS.ToArray());
                    }

                    // Reached only if no NicHelper call threw; otherwise the catch logs and the
                    // tip stays closed.
                    SaveChangesTip.IsOpen = true;
                }
                catch (Exception ex)
                {
                    Class.LogHelper.Append("SAVE_ERROR:" + ex.ToString());
                }
            }
        }

        private void ConfigureWindow()
        {
            try
            {
                ExtendsContentIntoTitleBar = true;

                if (Class.ThemeHelper.IsDarkTheme(EditPanel))
                {
                    // In a dark theme the caption buttons drawn over the extended content are set
                    // to white.
                    AppWindow.TitleBar.ButtonForegroundColor = Microsoft.UI.Colors.White;
                }

                if (AppWindow.Presenter is OverlappedPresenter presenter)
                {
                    // Applies only to an OverlappedPresenter; other presenter kinds keep their
                    // buttons.
                    presenter.IsMinimizable = false;
                    presenter.IsMaximizable = false;
                }
            }
            catch (Exception ex)
            {
                Class.LogHelper.Append("WINDOW_CONFIG_ERROR:" + ex.ToString());
            }
        }

        private void DNS_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.EditPanel.IsLoaded)
            {
                // SelectedIndex is -1 when nothing is selected, which disables RemoveDNS.
                RemoveDNS.IsEnabled = DNS_List.SelectedIndex >= 0 ? true : false;
            }
        }

        private void RemoveDNS_Click(object sender, RoutedEventArgs e)
        {
            if (DNS_List.SelectedItem is string DNS)
            {
                // Removes the first entry equal to the string, so with a repeated address the
                // earliest copy goes.
                CurrentDNS.Remove(DNS);
            }
        }

        private void ComfirmAddDNS_Click(object sender, RoutedEventArgs e)
        {
            // Adds the text as typed; duplicates are allowed and the box is not cleared.
            CurrentDNS.Add(NewDNS.Text);
        }

        private void DNSAdd_TextChanged(object sender, TextChangedEventArgs e)
        {
            ComfirmAddDNS.IsEnabled = (NewDNS.Text.Split('.').Length == 4) ? true : false;
        }

        private void DNSAdd_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Enter)
            {
                // Checking the button's state keeps Enter to the same four-part rule as the click.
                if (ComfirmAddDNS.IsEnabled)
                {
                    CurrentDNS.Add(NewDNS.Text);
                }
            }
        }

        /// <summary>
        /// With details, refills the form and CurrentDNS; with null, only enables or disables
        /// controls for the mode.
        /// </summary>
        private void Set_NIC_Info(bool IsDhcp, Class.NicHelper.AdapterDetails? adapterDetails = null)
        {
            try
            {
                if (adapterDetails != null)
                {
                    // Cleared first so servers of the previously selected adapter do not carry
                    // over.
                    CurrentDNS.Clear();
                    // Changing the index raises AssignmentMode_SelectionChanged, which calls back
                    // here with null details to re-apply enabling.
                    AssignmentMode.SelectedIndex = IsDhcp ? 0 : 1;
                    Ip.Text = adapterDetails.Value.IpAddress;
                    Gateway.Text = adapterDetails.Value.Gateway;
                    SubnetMask.Text = adapterDetails.Value.SubnetMask;
                    foreach (var DnsServer in adapterDetails.Value.DnsServers)
                    {
                        CurrentDNS.Add(DnsServer);
                    }
                }

                this.Ip.IsEnabled = !IsDhcp;
                this.Gateway.IsEnabled = !IsDhcp;
                this.SubnetMask.IsEnabled = !IsDhcp;
                this.AddDNS.IsEnabled = !IsDhcp;
                this.DNS_List.IsEnabled = !IsDhcp;
                if (IsDhcp)
                {
                    // DHCP needs no typed values, so saving is always allowed in that mode.
                    this.SaveChanges.IsEnabled = true;
                }
                else
                {
                    this.SaveChanges.IsEnabled = CanBeSaved;
                }
            }
            catch (Exception ex)
            {
                Class.LogHelper.Append("SET_NIC_INFO_ERROR:" + ex.ToString());
            }
        }

        private void GetNicDetails(string NicDescription)
        {
            try
            {
                var details = Class.NicHelper.GetAdapterDetails(NicDescription);

                // The returned details convert to a non-null AdapterDetails?, so Set_NIC_Info
                // always takes the full refill path.
                Set_NIC_Info(
                    IsDhcp: details.IsDhcp,
                    adapterDetails: details);
            }
            catch (Exception ex)
            {
                Class.LogHelper.Append("GET_NIC_DETAILS_ERROR:" + ex.ToString());
            }
        }

    }
}
