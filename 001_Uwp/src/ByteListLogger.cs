/*
 * Formats a byte list as comma-separated decimal values closed by a bracket and writes it as one
 * debug log line after a caller-supplied prefix.
 */
using Arc.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

internal sealed class ByteListLogger
{

    public ByteListLogger()
    {
    }
    public static void LogByteList(ILoggingAdapter logger, string prefix, List<byte> bytes)
    {
        // Returns early so the string is built only when debug logging is on; logger itself must
        // not be null.
        if (!logger.IsDebugEnabled())
        {
            return;
        }
        StringBuilder builder = new StringBuilder(StringLookup.dy(1753147091));
        bool first = true;
        foreach (byte value in bytes)
        {
            if (!first)
            {
                builder.Append(',');
            }
            builder.Append(value.ToString());
            first = false;
        }
        builder.Append(']');
        logger.Debug(string.Concat(prefix, StringLookup.dy(1753147099), builder == null ? null : builder.ToString()), Array.Empty<object>());
    }
}
