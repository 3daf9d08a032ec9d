namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Abstract with a protected constructor, so it can only be created through a derived
    /// instrument type.
    /// </summary>
    public abstract class InstrumentBase
    {
        protected InstrumentBase()
        {
        }
    }
}
