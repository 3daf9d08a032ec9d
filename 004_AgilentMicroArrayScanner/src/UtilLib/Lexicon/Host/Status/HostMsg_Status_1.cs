/*
 * Gives host status error codes counted up from ErrorsBase, so NotLexiconEntry is 0x0C080001 and
 * NotBitField is 0x0C080005. The Info enum holds only its base.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Status {
  public enum Errs {
    ErrorsBase = 0x0C080000 // 201850880

  , [Lexicon( HostError = true )]   NotLexiconEntry
  , [Lexicon( HostError = true )]   NotStatusItem
  , [Lexicon( HostError = true )]   NotFloat
  , [Lexicon( HostError = true )]   NotInt
  , [Lexicon( HostError = true )]   NotBitField
  }

  public enum Info {
    InfoBase = 0x0C080100 // 201851136
  }

  public enum PC{
    PCErrors = 0x00C0800
  , PCInfo   = 0x00C0801
  }
}
