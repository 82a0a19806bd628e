/*
 * Buffers frames from a mobile peer for the current command and hands them to a reader one at a
 * time. NewCommandReceived switches command and resets the buffer, AddNewData stores frames,
 * WaitForNextData polls for the expected key, and GetNextData returns it. Synchronized members
 * lock the instance, so frames can arrive on another thread while the reader sleeps.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Arc.Common.Interfaces;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.Uwp.PeripheralMode;

public class TransferProvider
{
    private TransferCommands _currentCommand;
    private uint _currentCommandCounter;

    private readonly ILoggingAdapter _logger;

    private readonly IMobileCommunicationTimeOuts _mobileCommunicationTimeOuts;

    /// <summary>
    /// Keyed by the chunk index in byte 1 during a mobile-to-PC transfer; for other commands it
    /// holds one frame under key 0.
    /// </summary>
    private readonly Dictionary<uint, List<byte>> _transferCommandDataEntries = new Dictionary<uint, List<byte>>();

    public TransferProvider(IMobileCommunicationTimeOuts mobileCommunicationTimeOuts, ILoggingFactory loggingFactory)
    {
        _logger = loggingFactory.GetLoggingAdapter(GetType());
        _mobileCommunicationTimeOuts = mobileCommunicationTimeOuts;
    }

    public TransferCommands CurrentCommand
    {
        get { return _currentCommand; }
    }

    private void SetCurrentCommand(TransferCommands transferCommand)
    {
        _currentCommand = transferCommand;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool NewCommandReceived(byte[] command, bool callBackExpected)
    {
        // A first byte of 177 leaves command and buffer untouched and returns true; any other byte
        // becomes the current command with an empty buffer and counter 0.
        var currentCommand = (TransferCommands)command[0];

        if(ValidateCommandCounter(currentCommand))
        {
            return true;
        }

        SetCurrentCommand(currentCommand);
        _currentCommandCounter = 0;
        _transferCommandDataEntries.Clear();

        return callBackExpected;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddNewData(List<byte> data)
    {
        // Frames under two bytes are dropped because byte 1 is read as the chunk key.
        if(data == null || data.Count < 2)
        {
            return;
        }

        switch(CurrentCommand)
        {
            case TransferCommands.RequestFileTransferMobileToPc: // Command Receiving data
                if(_transferCommandDataEntries.ContainsKey(data[1]))
                {
                    _transferCommandDataEntries[data[1]] = data;
                }
                else
                {
                    _transferCommandDataEntries.Add(data[1], new List<byte>(data));
                }

                return;
            case TransferCommands.RequestSendFileHash:
                // Only a ResponseSendFileHash frame is kept for a hash request; anything else
                // empties the buffer.
                if(data[0] != (byte)TransferCommands.ResponseSendFileHash)
                {
                    _transferCommandDataEntries.Clear();
                    _currentCommandCounter = 0;
                    return;
                }

                break;
        }

        // Other commands keep just the latest frame at key 0 with the counter reset, so
        // GetNextData reads it next.
        _transferCommandDataEntries.Clear();
        _currentCommandCounter = 0;
        _transferCommandDataEntries.Add(0, new List<byte>(data));
    }

    public void WaitForNextData()
    {
        var counter = 0;

        // Waits at most count times sleep, e.g. 10 polls of 100 ms is about one second; on timeout
        // it returns silently and GetNextData returns null.
        while(counter < _mobileCommunicationTimeOuts.WaitCounterMobileConnectionReadFromMobileOperation)
        {
            if(!HasEntry(_currentCommandCounter))
            {
                Thread.Sleep(_mobileCommunicationTimeOuts.SleepTimeMobileConnectionReadFromMobileOperation);
                counter++;
            }
            else
            {
                counter = _mobileCommunicationTimeOuts.WaitCounterMobileConnectionReadFromMobileOperation + 1;
            }
        }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private bool HasEntry(uint key)
    {
        return _transferCommandDataEntries.ContainsKey(key);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public byte[] GetNextData()
    {
        if(_transferCommandDataEntries.Count == 0)
        {
            return null;
        }

        if(!_transferCommandDataEntries.ContainsKey(_currentCommandCounter))
        {
            return null;
        }

        var data = _transferCommandDataEntries[_currentCommandCounter].ToArray();

        // Only these commands advance the counter, so successive calls read keys 0, 1, 2; others
        // keep returning key 0.
        if(CurrentCommand == TransferCommands.RequestFileTransferMobileToPc || CurrentCommand == TransferCommands.Response2FileTransferPcToMobile)
        {
            _currentCommandCounter++;
        }

        return data;
    }

    private bool ValidateCommandCounter(TransferCommands nextCommand)
    {
        if(nextCommand != TransferCommands.Response1FileTransferMobileToPc)
        {
            return false;
        }

        // At 254 the counter and buffer reset, so later chunks are read again from key 0.
        if(_currentCommandCounter < 254u)
        {
            return true;
        }

        _currentCommandCounter = 0;
        _transferCommandDataEntries.Clear();

        return true;
    }
}
