/*
 * Exposes one read-write Directory string for implementers to hold.
 */
namespace ArcAir.Simulation
{
    public interface IConfiguration
    {
        string Directory { get; set; }
    }
}
