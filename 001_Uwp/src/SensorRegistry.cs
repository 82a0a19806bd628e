/*
 * Holds one Sensor object per RF address in a dictionary. Sensors are created on demand, and later
 * lookups for the same address hand back the stored instance.
 */
using Arc.Common.Interfaces;
using System.Linq;
using System.Collections.Generic;
using Arc.Communication.Uwp.Ble;
using Arc.Communication.Common.Enums;


internal sealed class SensorRegistry
{
    private readonly ILoggingFactory _loggingFactory;
    private readonly IDictionary<ulong, Sensor> _sensors = new Dictionary<ulong, Sensor>();

    public SensorRegistry(ILoggingFactory loggingFactory)
    {
        _loggingFactory = loggingFactory;
    }

    public void ClearSensors()
    {
        _sensors.Clear();
    }

    public Sensor FindSensor(ulong rfAddress)
    {
        if (!_sensors.ContainsKey(rfAddress))
        {
            return null;
        }
        return _sensors[rfAddress];
    }
    public Sensor AddOrGetSensor(ulong rfAddress, List<BluetoothFeature> supportedEncryption)
    {
        Sensor sensor;
        // The encryption list is applied only when the sensor is created; for an address already
        // present the supplied list is ignored.
        if (!_sensors.ContainsKey(rfAddress))
        {
            _sensors.Add(rfAddress, sensor = new Sensor(rfAddress, _loggingFactory));
            sensor.SetBleSupportedEncryption(supportedEncryption);
        }
        else
        {
            sensor = _sensors[rfAddress];
        }
        return sensor;
    }
    public List<Sensor> GetSensors(Sensor filter)
    {
        if (filter == null)
        {
            return Enumerable.ToList<Sensor>(_sensors.Values);
        }
        // Matches on RfAddress alone and returns the registered instance, not the filter object;
        // an unknown address yields an empty list.
        if (_sensors.ContainsKey(filter.RfAddress))
        {
            return new List<Sensor>() { _sensors[filter.RfAddress] };
        }
        return new List<Sensor>();
    }
    public int GetSensorCount()
    {
        return _sensors.Count;
    }
}
