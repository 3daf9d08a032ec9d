using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Mail;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using ScannerMgrInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr.Info;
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

	/// <summary>
	/// Scanner license check. The license file (ScannerLicense.lic in the license folder) holds
	/// "Name=Value" lines - LicenseType, SerialNumber, ExpirationDate (yyyy-MM-dd, only for demo
	/// licenses) - and a Signature line: the RSA/SHA1 signature, in Base64, of the other lines as
	/// they stand in the file. It is valid when the signature verifies with the license public key,
	/// the serial number is the scanner's and, for a demo license, the expiration date has not
	/// passed.
	/// </summary>
	class ScannerLicense
	{
		#region Constants
		public const string LicenseFileName = "ScannerLicense.lic";
		/// <summary>
		/// Public key (RSA key XML) the license signatures are checked with.
		/// </summary>
		private const string LicensePublicKey = "LICENSE_PUBLIC_KEY_PLACEHOLDER";
		private const string SignatureName = "Signature";
		#endregion

		#region Properties
		/// <summary>
		/// The folder of the license file.
		/// </summary>
		public static string LicensePath
		{
			get { return Globals.CommonApplicationDataDir + "\\License"; }
		}
		public LicTypes LicType { get; private set; }
		public LicErrors LicError { get; private set; }
		/// <summary>
		/// Expiration date of a demo license; DateTime.MaxValue for a permanent license.
		/// </summary>
		public DateTime ExpirationDate { get; private set; }
		public string SerialNumber { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Reads and checks the license of the scanner with the given serial number.
		/// </summary>
		public ScannerLicense(string serialNumber)
		{
			SerialNumber = serialNumber;
			LicType = LicTypes.eTypeNone;
			ExpirationDate = DateTime.MaxValue;
			LicError = Check();
			if (LicError != LicErrors.eErrorNone)
				LicType = LicTypes.eTypeNone;
		}
		#endregion

		#region Methods
		private LicErrors Check()
		{
			if (!Directory.Exists(LicensePath))
			{
				Logger.Instance.Log((int)ScannerMgrInfo.NoLicense, LicensePath);
				return LicErrors.eNoLicensePath;
			}
			string licenseFile = Path.Combine(LicensePath, LicenseFileName);
			if (!File.Exists(licenseFile))
			{
				Logger.Instance.Log((int)ScannerMgrInfo.NoLicense, licenseFile);
				return LicErrors.eErrorNoLicenseFile;
			}

			Dictionary<string, string> fields = new Dictionary<string, string>();
			StringBuilder signedText = new StringBuilder();
			string signature = null;
			LicTypes licType = LicTypes.eTypeNone;
			DateTime expiration = DateTime.MaxValue;
			try
			{
				foreach (string line in File.ReadAllLines(licenseFile))
				{
					int sep = line.IndexOf('=');
					if (sep <= 0)
						continue;
					string name = line.Substring(0, sep).Trim();
					string value = line.Substring(sep + 1).Trim();
					if (name == SignatureName)
					{
						signature = value;
						continue;
					}
					fields[name] = value;
					signedText.Append(line).Append('\n');
				}
				if (signature == null || !fields.ContainsKey("LicenseType") || !fields.ContainsKey("SerialNumber"))
				{
					Logger.Instance.Log((int)ScannerMgrInfo.NoValidLicense, licenseFile);
					return LicErrors.eErrorInvalidLicenseFile;
				}
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				rsa.FromXmlString(LicensePublicKey);
				if (!rsa.VerifyData(Encoding.UTF8.GetBytes(signedText.ToString()), new SHA1CryptoServiceProvider(), Convert.FromBase64String(signature)))
				{
					Logger.Instance.Log((int)ScannerMgrInfo.NoValidLicense, licenseFile);
					return LicErrors.eErrorInvalidLicenseFile;
				}
				licType = (LicTypes)Enum.Parse(typeof(LicTypes), fields["LicenseType"]);
				if (fields.ContainsKey("ExpirationDate"))
					expiration = DateTime.ParseExact(fields["ExpirationDate"], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				// An unreadable file, a malformed field, signature or key: the file is not a license.
				Logger.Instance.Log((int)ScannerMgrInfo.NoValidLicense, licenseFile);
				return LicErrors.eErrorInvalidLicenseFile;
			}

			if (fields["SerialNumber"] != SerialNumber)
			{
				Logger.Instance.Log((int)ScannerMgrInfo.NoValidLicense, licenseFile);
				return LicErrors.eErrorInvalidSN;
			}
			ExpirationDate = expiration;
			if (expiration != DateTime.MaxValue)
			{
				int daysRemaining = (int)Math.Ceiling((expiration - DateTime.Today).TotalDays);
				if (daysRemaining <= 0)
				{
					Logger.Instance.Log((int)ScannerMgrInfo.DemoLicExpired, expiration.ToShortDateString());
					Logger.Instance.Log((int)ScannerMgrInfo.NoDemoDaysRemaining);
					return LicErrors.eErrorExpiredLicense;
				}
			}
			LicType = licType;
			Logger.Instance.Log((int)ScannerMgrInfo.LicenseDetails, licType, fields["SerialNumber"],
				expiration == DateTime.MaxValue ? "none" : expiration.ToShortDateString());
			if (licType == LicTypes.eTypeHiRes)
				Logger.Instance.Log((int)ScannerMgrInfo.HiResLicLoaded);
			return LicErrors.eErrorNone;
		}

		[ScannerMethod(LogMsgBuilder = true)]
		public static void BuildLogMsgs()
		{
			LogMsg.LogScope scope = LogMsg.LogScope.Instrument;
			LogMsg.LogLevel level = LogMsg.LogLevel.Info;
			LogMsgs.Add(new LogMsg(level, scope, (int)ScannerMgrInfo.HiResLicLoaded, "High resolution license loaded."));
			LogMsgs.Add(new LogMsg(level, scope, (int)ScannerMgrInfo.DemoLicExpired, "Demo license expired on {0}."));
			LogMsgs.Add(new LogMsg(level, scope, (int)ScannerMgrInfo.NoLicense, "No license found at '{0}'."));
			LogMsgs.Add(new LogMsg(level, scope, (int)ScannerMgrInfo.NoDemoDaysRemaining, "No demo days remaining."));
			LogMsgs.Add(new LogMsg(level, scope, (int)ScannerMgrInfo.NoValidLicense, "The license file '{0}' is not a valid license for this scanner."));
			LogMsgs.Add(new LogMsg(level, scope, (int)ScannerMgrInfo.LicenseDetails, "License: type '{0}', serial number '{1}', expiration date '{2}'."));
		}
		#endregion
	}
}
