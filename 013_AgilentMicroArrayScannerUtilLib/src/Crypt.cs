using System;
using System.Linq;
using System.Text;
using Agilent.MicroArrayScanner.LogLib;
using System.Security.Cryptography;
using System.IO;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public static class Crypt
    {
        /// <summary>
        /// `MD5Mismatch` means a listing named the file with a different hash; `NotVerified` means
        /// no listing named it at all.
        /// </summary>
        public enum VerificationResult
        {
           Verified,
           NotVerified,
           MD5Mismatch
        }

        /// <summary>
        /// Rotates ASCII letters by 13 within their case and leaves every other character as it is.
        /// For example, "abc" becomes "nop" and "Nz1" becomes "Am1".
        /// </summary>
        public static string EncryptOld(string value)
        {
            char[] valCharArray = value.ToCharArray();

            for (int lp1 = 0; lp1 < valCharArray.Length; lp1++)
            {
                int letter = valCharArray[lp1];

                if (letter >= 'a' && letter <= 'z')
                {

                    // A letter after 'm' moves back 13 and any other letter moves forward 13, so
                    // every result stays within a to z.
                    if (letter > 'm')
                    {
                        letter = letter - 13;

                    }

                    else
                    {
                        letter = letter + 13;

                    }

                }

                else if (letter >= 'A' && letter <= 'Z')
                {

                    if (letter > 'M')
                    {
                        letter = letter - 13;

                    }

                    else
                    {
                        letter = letter + 13;

                    }

                }

                valCharArray[lp1] = (char)letter;
            }

            return new string(valCharArray);
        }

        /// <summary>
        /// Returns Base64 text. The clear text is encoded as UTF-16 (`Encoding.Unicode`), and
        /// `Decrypt(string, string)` must decode it the same way.
        /// </summary>
        public static string Encrypt(string clearText, string Password)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            byte[] SaltBytes = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, SaltBytes);
            // Both values come from one `PasswordDeriveBytes` instance: the first 32 bytes become
            // the key and the next 16 the IV. `Decrypt` requests them in the same order, so
            // reordering these calls would break decryption.
            return Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
        }

        /// <summary>
        /// Encrypts with the `Rijndael` defaults (CBC mode, PKCS7 padding, 128-bit block), so the
        /// output length is the input length rounded up to the next multiple of 16.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing the `CryptoStream` flushes the final padded block into `ms`; reading `ms`
            // before this would lose the tail.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;

        }

        /// <summary>
        /// Applying the 13-letter rotation twice restores the input, so decoding just reuses
        /// `EncryptOld`.
        /// </summary>
        public static string DecryptOld(string value)
        {
            return Crypt.EncryptOld(value);

        }

        /// <summary>
        /// Inverse of the byte `Encrypt` and needs the same key and IV. Wrong key material or
        /// corrupted data usually surfaces as a `CryptographicException` when the stream is closed
        /// and the padding is checked.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Reverses `Encrypt(string, string)`: Base64 decode, same salt and derivation order, then
        /// UTF-16 decode.
        /// </summary>
        public static string Decrypt(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            byte[] SaltBytes = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, SaltBytes);
            byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>
        /// Returns the 16-byte MD5 digest as 32 lowercase hex characters. `Encoding.Default` is the
        /// system code page, so non-ASCII input may hash differently on machines with different
        /// code pages.
        /// </summary>
        public static string MD5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();

        }

        /// <summary>
        /// Folds only the first 8 digest bytes into an `int`. Each step shifts left by 4 and adds a
        /// whole byte, so neighbouring bytes overlap. For example, bytes 0x01 then 0x02 give 0x10 +
        /// 0x02 = 0x12.
        /// </summary>
        public static Int32 MD5HashInt(string input)
        {
            Int32 intHash = 0;
            MD5 md5Hash = MD5.Create();


            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(input));

            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < 8; i++)
            {
                intHash = intHash << 4;
                intHash += (Int32)data[i];
            }

            // Clearing the sign bit keeps the result non-negative, in the range 0 to
            // `Int32.MaxValue`.
            return intHash & (Int32)0x7FFFFFFF;
        }

        /// <summary>
        /// Streams the file through MD5 rather than loading it whole, and returns lowercase hex in
        /// the same format as `MD5Hash`.
        /// </summary>
        public static string MD5FileStreamHash(string fileName)
        {
            StringBuilder sBuilder = new StringBuilder();
            try
            {
                using (System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
                {
                    MD5 md5 = System.Security.Cryptography.MD5.Create();
                    byte[] fileData = md5.ComputeHash(fs);
                    for (int i = 0; i < fileData.Length; i++)
                    {
                        sBuilder.Append(fileData[i].ToString("x2"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any open or read failure becomes a `ScannerException` carrying the file name and
                // original message, which fill the {0} and {1} slots of the `EM_CantHashCompute`
                // text in `BuildLogMsgs`.
                throw new UtilLib.ScannerException((int)ErrMsgs.EM.EM_CantHashCompute, fileName, ex.Message);
            }
            return sBuilder.ToString();
        }

        /// <summary>
        /// `verificationFile` receives the path of the `.md5` file that decided the result, or an
        /// empty string when none did.
        /// </summary>
        public static VerificationResult Verify(string filePath, out string verificationFile)
        {
            string fileHash;
            fileHash = MD5FileStreamHash(filePath);
            string fileName;
            fileName = Path.GetFileName(filePath);
            string curPath;
            curPath = filePath;
            string rootPath;
            rootPath = Path.GetPathRoot(curPath);
            // Walks from the file's folder up to the root. For "C:\data\run\a.tif", it looks for
            // "a.tif" in "C:\data\run", then "run/a.tif" in "C:\data", then "data/run/a.tif" in
            // "C:\".
            do
            {
                curPath = Path.GetDirectoryName(curPath);
                DirectoryInfo di = new DirectoryInfo(curPath);
                FileInfo[] subFiles;
                // Every `.md5` file in the current folder is searched; the first line naming the
                // target decides the result, even if a later file agrees or disagrees.
                subFiles = di.GetFiles("*.md5");

                foreach (FileInfo fi in subFiles)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(fi.FullName))
                        {
                            while (sr.Peek() != -1)
                            {
                                string curLine;
                                curLine = sr.ReadLine();
                                /* the md5 file contains blank lines, comment lines and MD5 hash lines
                                 * we only look at MD5 hash lines
                                 */
                                if (curLine.Length > 0 && !curLine.StartsWith("#"))
                                {
                                    // A hash line is split on single spaces: token 0 is the hash,
                                    // and token 1 minus its first character is the relative file
                                    // name. A line with no space makes `successTokens[1]` throw,
                                    // which ends the search of that file.
                                    string[] successTokens = curLine.Split(' ');
                                    // The mismatch test runs before the match test on each line,
                                    // but both require the name to match, so a line naming the
                                    // target returns one of the two outcomes.
                                    if (successTokens[0] != fileHash && successTokens[1].Substring(1) == fileName)
                                    {
                                        verificationFile = fi.FullName;
                                        return VerificationResult.MD5Mismatch;
                                    }
                                    if (successTokens[0] == fileHash && successTokens[1].Substring(1) == fileName)
                                    {
                                        verificationFile = fi.FullName;
                                        return VerificationResult.Verified;
                                    }

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        new UtilLib.ScannerException((int)ErrMsgs.EM.EM_CantParseFile, fi.FullName, ex.Message);
                    }
                }
                // Before moving up a level, prefixes the folder just searched so the name stays
                // relative to the next, higher folder; '/' is used regardless of the platform's
                // separator.
                fileName = Path.GetFileName(curPath) + "/" + fileName;
            }
            while (curPath != rootPath);
            // Reached only after the root folder's listings have also been searched without a line
            // naming the file.
            verificationFile = String.Empty;
            return VerificationResult.NotVerified;
        }

        /// <summary>
        /// Adds the error-level Utilities-scope texts for the two codes used above; {0} takes the
        /// file path and {1} the exception message.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope logScope = LogMsg.LogScope.Utilities;
            LogMsg.LogLevel errorLevel = LogMsg.LogLevel.Error;

            LogMsgs.Add(new LogMsg(errorLevel, logScope, (int)ErrMsgs.EM.EM_CantHashCompute,
                "Compute hash of file '{0}' failed with error '{1}'."));

            LogMsgs.Add(new LogMsg(errorLevel, logScope, (int)ErrMsgs.EM.EM_CantParseFile,
                "Parse MD5 file '{0}' failed with error '{1}'."));

        }

    }



}
