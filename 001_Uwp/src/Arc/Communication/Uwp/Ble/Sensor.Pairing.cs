using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace Arc.Communication.Uwp.Ble
{
    public partial class Sensor
    {
        /// <summary>
        /// Pairs with every pairing kind, answering the requests in PairingRequested.
        /// </summary>
        private async Task<bool> PairAndHandlePairingRequested(DeviceInformation deviceInformation)
        {
            var customPairing = deviceInformation.Pairing.Custom;
            customPairing.PairingRequested += PairingRequested;
            try
            {
                var result = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly | DevicePairingKinds.DisplayPin |
                                                           DevicePairingKinds.ProvidePin | DevicePairingKinds.ConfirmPinMatch);
                Logger.Information("PairAsync result - " + result.Status);
                return result.Status == DevicePairingResultStatus.Paired || result.Status == DevicePairingResultStatus.AlreadyPaired;
            }
            finally
            {
                customPairing.PairingRequested -= PairingRequested;
            }
        }
    }
}
