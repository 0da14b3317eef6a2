/*
 * Re-raises the platform's network-availability notice as its own static event, hooked once in the
 * static constructor on first use of the class; IsAvailable asks the platform again on each read.
 */
using System;
using System.Net.NetworkInformation;

namespace ToolBox.Core
{
    /// <summary>
    /// Whether a network is available, and notice when that changes.
    /// </summary>
    public static class NetworkStatus
    {
        public static event EventHandler<NetworkStatusChangedArgs> AvailabilityChanged;

        static NetworkStatus()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                AvailabilityChanged?.Invoke(sender, new NetworkStatusChangedArgs(e.IsAvailable));
            };
        }

        public static bool IsAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
