namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CollateSlot
{
    /// <summary>
    /// PC line reference for Activity.CollateSlot
    /// </summary>
    public enum PC
    {
        PCInfo                = 0x91E02
        }

    /// <summary>
    /// Enum for info messages in Activity.CollateSlot
    /// </summary>
    public enum Info
    {
        InfoBase = 0x91E0200,
        [LexiconAttribute(Info = true)]
        CollatingScan = 0x91E0201
        }
    }
