using System.Collections.Generic;
using System.Linq;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.Common
{
    /// <summary>
    ///     Base class for the channels provider. This class manages the available communication channels and scanning
    ///     handlers.
    /// </summary>
    public class SupportedChannelsProviderBase : ISupportedChannelsProvider
    {
        #region Members

        /// <summary>
        ///     The channel for the scanning mode BluetoothPeripheral.
        /// </summary>
        protected IBlePeripheralModeChannel BlePeripheralModeChannel;

        /// <summary>
        ///     The list of supported communication channels.
        /// </summary>
        private Dictionary<CommunicationType, ICommunicationChannel> _communicationChannels;

        /// <summary>
        ///     The list of supported scanning handlers. This list does only contain the scanning types, which are really
        ///     necessary for the current platform, so that only devices will be found, which can be reached by the application in
        ///     the current application mode.
        /// </summary>
        private IList<IScanningHandler> _scanningHandlers;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="SupportedChannelsProviderBase" /> class.
        /// </summary>
        protected SupportedChannelsProviderBase()
        {
        }

        #endregion

        /// <summary>
        ///     The list of supported communication channels: all identified communication channels on the compilation platform
        ///     will be returned.
        ///     <para>
        ///         This is a dictionary of ARC specific communication types.
        ///         <list type="table">
        ///             <item>Key: <see cref="CommunicationType"/>.</item>
        ///             <item>Value: <see cref="ICommunicationChannel"/>.</item>
        ///         </list>
        ///     </para>
        /// </summary>
        protected Dictionary<CommunicationType, ICommunicationChannel> CommunicationChannels
        {
            // Nothing here assigns the dictionary, so a subclass must set it before Channels or
            // GetChannel is used, or they throw.
            get { return _communicationChannels; }
            set { _communicationChannels = value; }
        }

        #region ISupportedChannelsProvider

        /// <summary>
        ///     Gets the addresses of the communication channels, which are supported on the currently running platform.
        ///     <para>
        ///         If no communication address is supported on the current platform, an empty list will be returned.
        ///     </para>
        /// </summary>
        /// <value>The channels.</value>
        public List<ICommunicationChannel> Channels => CommunicationChannels.Values.ToList();

        /// <summary>
        ///     Gets or sets the scanning handlers, which are supported by the current platform.
        ///     <para>
        ///         If the ARC API is e.g. running on the same platform like the ARC application, all channels can be accessed and
        ///         inititiated. If the ARC API is running on the system core module, only scanning handlers for devices, which can
        ///         be accessed by the system core module will be initiated.
        ///     </para>
        /// </summary>
        /// <value>The scanning handlers.</value>
        public IList<IScanningHandler> ScanningHandlers
        {
            // Null until a subclass assigns it; nothing here builds a default list.
            get { return _scanningHandlers; }
            protected set
            {
                _scanningHandlers = value;
            }
        }

        /// <summary>
        ///     Gets a channel, which matches the requested communication type. If the channel is not supported on the current
        ///     platform null will be returned.
        /// </summary>
        /// <param name="communicationType">Type of the communication.</param>
        /// <returns></returns>
        public ICommunicationChannel GetChannel(CommunicationType communicationType)
        {
            // Checking the key first makes an unsupported type return null instead of throwing
            // KeyNotFoundException.
            if (!CommunicationChannels.ContainsKey(communicationType))
            {
                return null;
            }

            return CommunicationChannels[communicationType];
        }

        /// <summary>
        ///     Gets the channel for the scanning mode BluetoothPeripheral
        /// </summary>
        /// <returns></returns>
        public IBlePeripheralModeChannel GetBlePeripheralModeChannel()
        {
            // May be null when the subclass never assigned the peripheral channel.
            return BlePeripheralModeChannel;
        }

        #endregion
    }
}
