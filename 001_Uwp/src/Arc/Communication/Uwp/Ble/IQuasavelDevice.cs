/*
 * Declares a connectable device contract and a sensor contract that extends it with register reads
 * and writes, raw command sending, and notification and encryption settings; calls report int
 * results, and reads pair that int with the returned bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Uwp.Ble;

public interface IQuasavelDevice
{
    Task<int> Connect(bool withNotification = true);

    bool IsConnected();

    int Disconnect();

    void SetEnableFastConnectTimeout(bool enabled);

    UwpSensorScanData GetScanData();
}

public interface ISensor : IQuasavelDevice
{
    Task<Tuple<int, byte[]>> ReadRegister(uint regAddress, uint length);

    void SetBleSupportedEncryption(List<BluetoothFeature> bleSupportedEncryptions);

    Task<int> WriteRegister(uint regAddress, byte[] data, bool ignoreResult = false);

    Task<Tuple<int, byte[]>> SendData(byte[] command, int failureErrorCode, bool ignoreResponse = false);

    bool SupportNotifications { set; }

    int WaitingTimeAfterRestart { get; }
}
