using System.IO;
using System.Globalization;

using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public static class MakeScanFile
    {

        // folder is full path name of a directory.  
        public static string ScanFileFromFolder(string folder)
        {
            string tiffName;

            // Only a path ending exactly in ".tif" is taken as a file name; anything else is taken
            // as a folder.
            if (Path.GetExtension(folder) == @".tif")
            {
                tiffName = folder;

                string newName = tiffName;
                int i = 1;
                // Break off file name and extension 
                while (File.Exists(newName))
                {
                    // Suffixes are numbered without padding, e.g. scan.tif, then scan_1.tif,
                    // scan_2.tif.
                    string tempFileName = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(tiffName), i, Path.GetExtension(tiffName));
                    newName = Path.Combine(Path.GetDirectoryName(tiffName), tempFileName);
                    i++;
                }

                tiffName = newName;

            }
            else
            {
                // The es-ES long time pattern gives a 24-hour clock, e.g. "14:05:09", so the name
                // is a time of day with no date.
                tiffName = System.DateTime.Now.ToString("T", System.Globalization.CultureInfo.CreateSpecificCulture("es-ES")).Trim();

                // Colons are not allowed in Windows file names, so separators become dashes and
                // spaces become underscores.
                tiffName = tiffName.Replace(':', '-').Replace(' ', '_').Replace('.', '-');

                // A name made in the same second as an existing file is not checked, so it can
                // reuse that file's path.
                tiffName += ".tif";         // must be a .tif so we don't have to deal with the -00001 appendage.

                tiffName = Path.Combine(folder, tiffName);
            }

            return tiffName;
        }

    }
}
