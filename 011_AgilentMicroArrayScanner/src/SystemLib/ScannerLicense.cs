using System.Security.Cryptography;
using System.Net.Mail;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
namespace Agilent.MicroArrayScanner.SystemLib
{
	#region Enumerated types
	/// <summary>
	/// License types.
	/// </summary>
	enum LicTypes { eTypeNone, eTypeLoRes = eTypeNone, eTypeHiRes };

	// License error types.
	enum LicErrors {eErrorNone,
					/// <summary>
					/// eTypeLoRes shares the value of eTypeNone, so the two cannot be told apart
					/// when compared.
					/// </summary>
					eErrorNoLicenseFile, eErrorInvalidLicenseFile, 
					eErrorExpiredLicense, eErrorInvalidSN, eNoLicensePath };
    #endregion
}
