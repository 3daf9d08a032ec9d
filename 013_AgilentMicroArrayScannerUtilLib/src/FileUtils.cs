using System.Linq;

using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class FileUtils
    {

        //===
        //MakeUniqueFileNameFromPath(string inputFilePath)
        //  creates a unique file name from the fileName by adding 001, 002, 003, etc. before the '.' of the file extension.
        //  used to create unique Tiff file names with full path name.
        //===
        public static string MakeUniqueFileNameFromPath(string inputFilePath)
        {
            string incrementedPath = inputFilePath;
            string fileName = Path.GetFileNameWithoutExtension(inputFilePath);
            // A trailing "_001" is removed first so that "sample_001" becomes "sample_002", not
            // "sample_001_001".
            if (fileName.EndsWith(@"_001"))    // this prevents error cause by doing sample.txt --> turns it into sample_001_001.txt
            {
                fileName = fileName.Substring(0, fileName.Length - 4);
            }
            int i = 1;
            // When the input path is free it is returned unchanged with no suffix.
            while (File.Exists(incrementedPath))
            {
                // Suffixes are padded to three digits; past 999 they simply grow longer, e.g.
                // _1000.
                string tempFileName = string.Format("{0}_{1:000}{2}", fileName, i, Path.GetExtension(inputFilePath));
                incrementedPath = Path.Combine(Path.GetDirectoryName(inputFilePath), tempFileName);
                i++;
            }
            inputFilePath = incrementedPath;
            return inputFilePath;
        }

        //===
        //MakeUniqueDirNameFromPath(string inputDirPath)
        //  creates a unique directory from the original name by adding 001, 002, 003, etc - up to 3 zeroes
        //  used to create unique dird names with full path name.
        //===
        public static string MakeUniqueDirNameFromPath(string inputDirPath)
        {

            // Only "_001" is removed; a path ending "_002" gets another suffix on top, e.g.
            // "_002_001".
            if (inputDirPath.EndsWith(@"_001"))    // this prevents error cause by doing sample --> turns it into sample_001_001
            {
                inputDirPath = inputDirPath.Substring(0, inputDirPath.Length - 4);
            }
            string uniqueDirPath;

            int i = 1;
            // Unlike the file version, a suffix is always added, even when the bare folder path
            // does not exist.
            do
            {
                uniqueDirPath = string.Format(@"{0}_{1:000}", inputDirPath, i);
                i++;
            } while (Directory.Exists(uniqueDirPath));

            return uniqueDirPath;
        }
    }
}
