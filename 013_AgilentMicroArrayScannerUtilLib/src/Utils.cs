using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// How a parameter must appear in a parameter file (.scn, .cal, .col, ...).
    /// </summary>
    public enum Validity
    {
        /// <summary>The parameter may be left out; it then keeps its value.</summary>
        OPTIONAL,
        /// <summary>The parameter must be given, unless the attribute names a default value.</summary>
        FORCED,
    }

    /// <summary>
    /// Names a property in the text form of a parameter object: Tag is the name written to and
    /// read from parameter files, Description says what it is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ParamCfgAttribute : Attribute
    {
        public string Tag { get; private set; }
        public string Description { get; private set; }
        public Validity Validity { get; private set; }
        public object DefaultValue { get; private set; }
        public bool HasDefaultValue { get; private set; }

        public ParamCfgAttribute(string tag, string description, Validity validity)
        {
            Tag = tag;
            Description = description;
            Validity = validity;
        }

        public ParamCfgAttribute(string tag, string description, Validity validity, object defaultValue)
            : this(tag, description, validity)
        {
            DefaultValue = defaultValue;
            HasDefaultValue = true;
        }
    }

    /// <summary>
    /// Helpers shared by the libraries: text form of parameter objects, file/folder/disk checks,
    /// size and time formatting and version strings.
    /// </summary>
    public static class Utils
    {
        #region Parameter objects

        /// <summary>
        /// One "name,value" line per public readable property, in declaration order; the name is
        /// the ParamCfg tag when the property has one. Numbers use the invariant culture.
        /// </summary>
        public static string ParameterObjectToString(object obj)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!pi.CanRead || pi.GetIndexParameters().Length > 0)
                    continue;
                object value;
                try
                {
                    value = pi.GetValue(obj, null);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                sb.AppendLine(ParamName(pi) + "," + Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Sets the properties of obj from text written by ParameterObjectToString. Lines naming no
        /// writable property are skipped. A FORCED parameter missing from the text takes its
        /// default value, or throws when it has none.
        /// </summary>
        public static void ParameterObjectFromString(object obj, string text)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (StringReader sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    int comma = line.IndexOf(',');
                    if (comma > 0)
                        values[line.Substring(0, comma).Trim()] = line.Substring(comma + 1).Trim();
                }
            }

            foreach (PropertyInfo pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!pi.CanWrite || pi.GetIndexParameters().Length > 0)
                    continue;
                string name = ParamName(pi);
                ParamCfgAttribute cfg = ParamCfg(pi);
                TypeConverter conv = TypeDescriptor.GetConverter(pi.PropertyType);
                if (values.ContainsKey(name))
                {
                    if (conv.CanConvertFrom(typeof(string)))
                        pi.SetValue(obj, conv.ConvertFromString(null, CultureInfo.InvariantCulture, values[name]), null);
                }
                else if (cfg != null && cfg.Validity == Validity.FORCED)
                {
                    if (!cfg.HasDefaultValue)
                        throw new FormatException(string.Format("Parameter '{0}' ({1}) is missing.", name, cfg.Description));
                    pi.SetValue(obj, Convert.ChangeType(cfg.DefaultValue, pi.PropertyType, CultureInfo.InvariantCulture), null);
                }
            }
        }

        private static ParamCfgAttribute ParamCfg(PropertyInfo pi)
        {
            object[] attrs = pi.GetCustomAttributes(typeof(ParamCfgAttribute), true);
            return attrs.Length > 0 ? (ParamCfgAttribute)attrs[0] : null;
        }

        private static string ParamName(PropertyInfo pi)
        {
            ParamCfgAttribute cfg = ParamCfg(pi);
            return cfg != null ? cfg.Tag : pi.Name;
        }

        /// <summary>
        /// Puts "prefix," in front of every line of text.
        /// </summary>
        public static string Prepend(string prefix, string text)
        {
            StringBuilder sb = new StringBuilder();
            using (StringReader sr = new StringReader(text ?? string.Empty))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                    sb.AppendLine(prefix + "," + line);
            }
            return sb.ToString().TrimEnd();
        }

        #endregion

        #region Files, folders and disks

        /// <summary>
        /// The printable characters a file name must not hold.
        /// </summary>
        public static readonly char[] InvalidFileNamePrintableChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        public static bool IsValidFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.Trim().Length == 0)
                return false;
            if (fileName.IndexOfAny(InvalidFileNamePrintableChars) >= 0)
                return false;
            foreach (char c in fileName)
            {
                if (char.IsControl(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to create (and remove) a file in the folder; on failure errMsg tells why.
        /// </summary>
        public static bool IsFolderWriteAccessible(string folderPath, out string errMsg)
        {
            errMsg = string.Empty;
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    errMsg = string.Format("Folder '{0}' does not exist.", folderPath);
                    return false;
                }
                string probe = Path.Combine(folderPath, "~" + Guid.NewGuid().ToString("N") + ".tmp");
                using (FileStream fs = File.Create(probe))
                {
                }
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Free bytes available to the user (quota applied), total bytes and total free bytes of
        /// the disk that holds the folder.
        /// </summary>
        public static void GetDiskFreeSpace(string folderPath, ref long freeBytesAvailable, ref long totalNumberOfBytes, ref long totalNumberOfFreeBytes)
        {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folderPath)));
            freeBytesAvailable = drive.AvailableFreeSpace;
            totalNumberOfBytes = drive.TotalSize;
            totalNumberOfFreeBytes = drive.TotalFreeSpace;
        }

        public static string GetFileSizeString(double bytes)
        {
            return GetFormatedFileSizeInfo(bytes, "GB", "MB", "KB");
        }

        #endregion

        #region Formatting

        /// <summary>
        /// A byte count in the largest unit that keeps it at 1 or more, e.g. 1536 gives "1.50 KB".
        /// </summary>
        public static string GetFormatedFileSizeInfo(double bytes, string unitGB, string unitMB, string unitKB)
        {
            const double KB = 1024d;
            if (bytes >= KB * KB * KB)
                return string.Format("{0:0.00} {1}", bytes / (KB * KB * KB), unitGB);
            if (bytes >= KB * KB)
                return string.Format("{0:0.00} {1}", bytes / (KB * KB), unitMB);
            return string.Format("{0:0.00} {1}", bytes / KB, unitKB);
        }

        /// <summary>
        /// A time in seconds as hours and minutes, minutes rounded up, e.g. 3700 gives
        /// "1 hr 2 min" and 30 gives "1 min".
        /// </summary>
        public static string GetFormatedTimeInfo(double seconds, string unitHour, string unitMinute)
        {
            int minutes = (int)Math.Ceiling(Math.Max(seconds, 0d) / 60d);
            int hours = minutes / 60;
            minutes %= 60;
            if (hours > 0)
                return string.Format("{0} {1} {2} {3}", hours, unitHour, minutes, unitMinute);
            return string.Format("{0} {1}", minutes, unitMinute);
        }

        /// <summary>
        /// A time in seconds as hours, minutes and seconds, leading zero units left out, e.g. 3725
        /// gives "1 hr 2 min 5 sec" and 45 gives "45 sec".
        /// </summary>
        public static string GetFormatedTimeInfo(double seconds, string unitHour, string unitMinute, string unitSecond)
        {
            int total = (int)Math.Ceiling(Math.Max(seconds, 0d));
            int hours = total / 3600;
            int minutes = (total % 3600) / 60;
            total %= 60;
            if (hours > 0)
                return string.Format("{0} {1} {2} {3} {4} {5}", hours, unitHour, minutes, unitMinute, total, unitSecond);
            if (minutes > 0)
                return string.Format("{0} {1} {2} {3}", minutes, unitMinute, total, unitSecond);
            return string.Format("{0} {1}", total, unitSecond);
        }

        #endregion

        #region Version strings

        /// <summary>
        /// One to four dot-separated numbers, e.g. "1.2.3.4".
        /// </summary>
        public static bool IsValidVersionString(string version)
        {
            if (string.IsNullOrEmpty(version))
                return false;
            string[] terms = version.Trim().Split('.');
            if (terms.Length > 4)
                return false;
            foreach (string term in terms)
            {
                int n;
                if (!int.TryParse(term, NumberStyles.None, CultureInfo.InvariantCulture, out n))
                    return false;
            }
            return true;
        }

        public static int GetNumberOfVersionTerms(string version)
        {
            return version.Trim().Split('.').Length;
        }

        /// <summary>
        /// The terms of a version string; missing terms are 0.
        /// </summary>
        public static void VersionStringToNumbers(string version, out int ver1, out int ver2, out int ver3, out int build)
        {
            int[] n = VersionTerms(version, 4);
            ver1 = n[0];
            ver2 = n[1];
            ver3 = n[2];
            build = n[3];
        }

        /// <summary>
        /// Compares the first numTerms terms of two version strings numerically: 1 when version1
        /// is newer, -1 when it is older, 0 when they are equal.
        /// </summary>
        public static int CompareVersions(string version1, string version2, int numTerms)
        {
            int[] v1 = VersionTerms(version1, numTerms);
            int[] v2 = VersionTerms(version2, numTerms);
            for (int i = 0; i < numTerms; i++)
            {
                if (v1[i] != v2[i])
                    return v1[i] > v2[i] ? 1 : -1;
            }
            return 0;
        }

        private static int[] VersionTerms(string version, int numTerms)
        {
            int[] result = new int[Math.Max(numTerms, 0)];
            string[] terms = version.Trim().Split('.');
            for (int i = 0; i < result.Length && i < terms.Length; i++)
                result[i] = int.Parse(terms[i], CultureInfo.InvariantCulture);
            return result;
        }

        #endregion

        #region Test reports

        /// <summary>
        /// All Summary.html files (test group summaries) under the folder and its sub folders.
        /// </summary>
        public static void FindSummaryFiles(string folderPath, ref List<string> summaryFiles)
        {
            if (!Directory.Exists(folderPath))
                return;
            foreach (string file in Directory.GetFiles(folderPath, "Summary.html", SearchOption.AllDirectories))
                summaryFiles.Add(file);
        }

        /// <summary>
        /// Groups the rows of a test code table: groups[group][TestCode] = display name, with the
        /// group and display name taken from the named columns.
        /// </summary>
        public static void CreateGroups(ref Dictionary<string, Dictionary<string, string>> groups,
                                        Dictionary<string, List<string>> codes, string groupColumn, string displayColumn)
        {
            List<string> codeColumn = codes["TestCode"];
            for (int i = 0; i < codeColumn.Count; i++)
            {
                string group = codes[groupColumn][i];
                if (!groups.ContainsKey(group))
                    groups.Add(group, new Dictionary<string, string>());
                groups[group][codeColumn[i]] = codes[displayColumn][i];
            }
        }

        /// <summary>
        /// Writes reportPath + reportName + ".html": the header and instrument lines, then per group
        /// one line per test code with its display name and its summary line (summaries[code]).
        /// With highlightFail, "Fail" is shown in red. Returns the path of the report.
        /// </summary>
        public static string GenerateHtmlReport(string reportPath, string reportName, string reportHeader,
                                                string serial, string model, string hostID, string operatr, bool highlightFail,
                                                Dictionary<string, Dictionary<string, string>> groups, Dictionary<string, string> summaries)
        {
            string file = reportPath + reportName + ".html";
            using (StreamWriter sw = new StreamWriter(file))
            {
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine(string.Format("<title>{0}</title>", reportHeader));
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");
                sw.WriteLine(string.Format("<h2>{0}</h2>", reportHeader));
                sw.WriteLine(string.Format("Serial: {0}<br>", serial));
                sw.WriteLine(string.Format("Model: {0}<br>", model));
                sw.WriteLine(string.Format("TimeStamp: {0}<br>", DateTime.Now));
                sw.WriteLine(string.Format("Host ID: {0}<br>", hostID));
                sw.WriteLine(string.Format("Operator: {0}<br>", operatr));
                foreach (string group in groups.Keys)
                {
                    sw.WriteLine(string.Format("<h3>{0}</h3>", group));
                    foreach (KeyValuePair<string, string> code in groups[group])
                    {
                        string summary;
                        if (!summaries.TryGetValue(code.Key, out summary))
                            summary = string.Empty;
                        if (highlightFail && !summary.Contains(">Fail<"))
                            summary = summary.Replace("Fail", "<font color=\"red\">Fail</font>");
                        if (!summary.EndsWith("<br>"))
                            summary += "<br>";
                        sw.WriteLine(string.Format("{0}:&nbsp;&nbsp;{1}", code.Value, summary));
                    }
                }
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
            }
            return file;
        }

        #endregion

        #region Operating system

        [Flags]
        private enum ExecutionState : uint
        {
            SystemRequired = 0x00000001,
            Continuous = 0x80000000,
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(ExecutionState esFlags);

        /// <summary>
        /// Keeps Windows from suspending while the instrument is in use (true), or gives that back
        /// (false). Other systems have no such request.
        /// </summary>
        public static void KeepAliveOnOS(bool keepAlive)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            SetThreadExecutionState(keepAlive
                ? ExecutionState.SystemRequired | ExecutionState.Continuous
                : ExecutionState.Continuous);
        }

        #endregion
    }
}
