/*
 * Groups the baud rate, parity and stop-bit settings of a wired connection, each typed by its own
 * enum and written under a lowercase JSON key. An absent key leaves that enum at its zero value.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class WiredConnectionSettings
{
    private Baudrate baudrate;
    private Parity parity;
    private Stopbits stopbits;
    [JsonProperty("baudrate")]
    public Baudrate Baudrate
    {
        get
        {
            return baudrate;
        }
        set
        {
            baudrate = value;
        }
    }

    [JsonProperty("parity")]
    public Parity Parity
    {
        get
        {
            return parity;
        }
        set
        {
            parity = value;
        }
    }

    [JsonProperty("stopbits")]
    public Stopbits Stopbits
    {
        get
        {
            return stopbits;
        }
        set
        {
            stopbits = value;
        }
    }
}
