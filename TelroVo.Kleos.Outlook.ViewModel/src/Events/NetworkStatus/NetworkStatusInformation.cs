using System;
using System.Net.NetworkInformation;

namespace TelroVo.Kleos.Outlook.ViewModel.Events.NetworkStatus
{
    /// <summary>
    /// Whether the machine has a network, as the system reports it. AvailabilityChanged is raised
    /// when that changes, by the system or on SignalAvailabilityChange.
    /// </summary>
    public static class NetworkStatusInformation
    {
        private static bool _isAvailable = NetworkInterface.GetIsNetworkAvailable();

        static NetworkStatusInformation()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => SignalAvailabilityChange();
        }

        public static event Action<bool> AvailabilityChanged;

        public static bool IsAvailable => _isAvailable;

        /// <summary>
        /// Asks the system again, e.g. after a call failed for lack of connection.
        /// </summary>
        public static void SignalAvailabilityChange()
        {
            var isAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (isAvailable == _isAvailable)
                return;

            _isAvailable = isAvailable;
            AvailabilityChanged?.Invoke(isAvailable);
        }
    }
}
