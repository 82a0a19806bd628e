/*
 * Gives the application settings; ConfigurationHandler returns one shared instance.
 */
namespace ArcAir.Common
{
    public interface IConfigurationHandler
    {
        IApplicationConfiguration GetAppConfiguration();
    }
}
