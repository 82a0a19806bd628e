/*
 * Assigns COM ports to channels whose port may change automatically, so that a channel that lost
 * its port moves to one no other channel holds. The list of supported device models is set through
 * SupportedComPorts and read under a static lock that all instances share.
 * UpdateChannelsConnectionState first records every port already held by any channel. Then, for
 * each channel with an automatic port, it builds the list of that channel's available ports that
 * pass the model filter. It keeps the current port if that port is still listed; otherwise it
 * moves the channel to the first listed port that is not held, or to -1 when none is free. Timing
 * is logged around the pass when scan performance logging is on.
 */
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Arc.Common.Interfaces;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.NativeWrapper
{
    public class NativeScanningHandler : IComPortBasedScanningHandler
    {
        /// <summary>
        /// Copied from the constructor argument, so later changes to the caller's list do not add
        /// or remove channels here.
        /// </summary>
        private readonly List<IComPortBasedCommunicationChannel> m_comChannels;
        private readonly ILoggingAdapter m_logger;
        /// <summary>
        /// Replaced as a whole by the setter rather than changed in place; readers get whichever
        /// list is current at the moment they read it.
        /// </summary>
        private IList<SupportedComPort> m_SupportedComPorts = new List<SupportedComPort>();

        public NativeScanningHandler(ILoggingFactory loggingFactory, List<IComPortBasedCommunicationChannel> channels)
        {
            m_logger = loggingFactory.GetLoggingAdapter(GetType());
            m_comChannels = new List<IComPortBasedCommunicationChannel>(channels);
        }

        /// <summary>
        /// Static, so one lock guards this list across every handler instance. Monitor locks are
        /// re-entrant, which lets GetSupportedComPorts take the lock while the scan loop already
        /// holds it.
        /// </summary>
        protected static readonly object SupportedComPortsLock = new object();

        /// <summary>
        /// Returns the list itself, not a copy; the lock only orders this read against a concurrent
        /// replacement by the setter.
        /// </summary>
        private IList<SupportedComPort> GetSupportedComPorts()
        {
            lock (SupportedComPortsLock)
            {
                return m_SupportedComPorts;
            }
        }

        public IList<SupportedComPort> SupportedComPorts
        {
            set
            {
                lock (SupportedComPortsLock)
                {
                    // The incoming list is copied, so the caller can keep changing its own list
                    // without affecting the filter.
                    m_SupportedComPorts = new List<SupportedComPort>(value);
                }
            }
        }

        public void UpdateChannelsConnectionState()
        {
            System.Diagnostics.Stopwatch sw = null;
            try
            {
                if ( m_logger.IsDevicesScanPerformanceLoggingEnabled())
                {
                    sw = System.Diagnostics.Stopwatch.StartNew();
                }

                //mark the com ports already assigned to channels as occupied
                List<int> occupiedComPorts = new List<int>();
                // Gathered across all channels before any reassignment, so no channel is handed a
                // port that another channel already holds. A negative port means no port and is
                // left out.
                foreach (var ch in m_comChannels)
                {
                    var port = ch.GetComPort();
                    if (port >= 0)
                    {
                        occupiedComPorts.Add(port);
                    }
                }

                //check only channels with automatic com port
                foreach (var ch in m_comChannels)
                {
                    // Channels with a fixed port are left untouched and keep their entry in the
                    // occupied list.
                    if (ch.ShouldChangeComPort())
                    {
                        //update the list of available com ports, according to the current platform states
                        IList<int> supportedComPorts = new List<int>();
                        lock (SupportedComPortsLock)
                        {
                            foreach (ComPortProperties cp in ch.GetAvailComPorts())
                            {
                                var isSupported = false;
                                //assume wireless are always supported so skip them to avoid calling GetSupportedComPorts
                                if (CommunicationTypeHelper.IsWiredCommunicationType(ch.GetCommunicationType()))
                                {
                                    // A wired port counts only when both manufacturer and product
                                    // name match an entry, so an empty supported list rejects
                                    // every wired port.
                                    foreach (var supportedComPort in GetSupportedComPorts())
                                    {
                                        if (cp.ManufacturerName == supportedComPort.ManufacturerName &&
                                            cp.ProductName == supportedComPort.ProductName)
                                        {
                                            isSupported = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    isSupported = true; 
                                }
                                
                                if (isSupported)
                                {
                                    supportedComPorts.Add((int)cp.ComPortNumber);
                                }
                            }
                        }
            
                        //first, check if the channel's com port is still there
                        var oldPort = ch.GetComPort();
                        // A port that is still listed is kept, even if another channel shares it.
                        // A channel at -1 always fails this test and so searches for a free port
                        // on each pass. Example: held ports [3], channel B at -1 with listed ports
                        // [3,5]; port 3 is held, so B gets 5.
                        if (!supportedComPorts.Contains(oldPort))
                        {
                            //remove the old com port from the occupied list
                            occupiedComPorts.Remove(oldPort);

                            //then look for another free com port
                            bool foundNewPort = false;
                            foreach (var port in supportedComPorts)
                            {
                                // The first free port, in the order the channel reported its
                                // ports, wins.
                                if (!occupiedComPorts.Contains(port))
                                {
                                    foundNewPort = true;
                                    occupiedComPorts.Add(port); //mark the new port as occupied

                                    ch.SetComPort(port);    //set the new com port to the channel
                                    break;
                                }
                            }

                            if (!foundNewPort)
                            {
                                //no available com port, set it to -1
                                ch.SetComPort(-1);
                            }
                        }
                    }
                }
            }
            finally
            {
                // sw is null when logging was switched on after the pass started; the
                // null-conditional calls then log an empty elapsed value.
                if (m_logger.IsDevicesScanPerformanceLoggingEnabled())
                {
                    sw?.Stop();
                    m_logger.Debug("(PERF) UpdateChannelsConnectionState::Elapsed(ms)=" + sw?.Elapsed.TotalMilliseconds + "");
                }
            }
        }

        public void StartScanning()
        {
        }

        public void StopScanning()
        {
        }
    }
}
