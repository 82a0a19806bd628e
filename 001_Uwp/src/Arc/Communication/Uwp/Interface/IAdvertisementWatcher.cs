namespace Arc.Communication.Uwp.Interface;

/// <summary>
/// Listens to the advertisements of the BLE sensors around.
/// </summary>
public interface IAdvertisementWatcher
{
    void Start();

    void Stop();
}
