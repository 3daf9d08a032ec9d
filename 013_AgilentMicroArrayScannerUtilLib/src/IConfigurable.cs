/*
 * Lets a type take its settings from a Config instance through Configure.
 */
namespace Agilent.MicroArrayScanner.UtilLib
{
    public interface IConfigurable
    {
        void Configure(Config cfg);
    }
}
