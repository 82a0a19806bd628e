/*
 * Holds a wait handle, a code-and-bytes payload and an error code.
 */
using System;
using System.Threading;

namespace Arc.Communication.Uwp.Ble;

public class ReceivedData
{
    public ManualResetEvent? SyncEvent { get; set; }
    public Tuple<int, byte[]>? Data { get; set; }

    public int ErrorCodes { get; set; }
}
