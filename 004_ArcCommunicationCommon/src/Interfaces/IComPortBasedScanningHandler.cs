using System.Collections.Generic;
using Arc.Communication.Common.Data;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     Extends the <see cref="IScanningHandler" /> interface. Scanning handlers which are based on the serial COM port
    ///     communication implement this interface.
    /// </summary>
    public interface IComPortBasedScanningHandler : IScanningHandler
    {
        /// <summary>
        /// Sets the supported COM ports, which can be used by the application.
        /// </summary>
        /// <value>The supported com ports.</value>
        IList<SupportedComPort> SupportedComPorts { set; }
    }
}
