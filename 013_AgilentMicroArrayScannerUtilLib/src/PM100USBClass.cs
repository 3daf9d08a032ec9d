/*
 * Runs PM100USB.exe from Globals.PM100Dir as a hidden child process and reads its standard output
 * to get a power meter's ID string and an averaged power reading. GetID creates the Process object
 * that GetPower then reuses, so GetID has to run first. Both methods throw ScannerException when
 * the output contains "error" in any letter case.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class PM100USBClass
    {
        /// <summary>
        /// Set only by GetID; GetPower changes its arguments and starts it again.
        /// </summary>
        private Process PM100;

        /// <summary>
        /// Gets power meter ID string.
        /// </summary>
        /// <returns>power meter ID string</returns>
        public string GetID()
        {
            PM100 = new Process();
            PM100.StartInfo.FileName = Globals.PM100Dir + "\\PM100USB.exe";
            PM100.StartInfo.UseShellExecute = false;
            PM100.StartInfo.RedirectStandardOutput = true;
            PM100.StartInfo.CreateNoWindow = true;
            PM100.Start();
            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            String s = PM100.StandardOutput.ReadToEnd();
            PM100.WaitForExit();
            if (s.ToLower().Contains("error"))
            {
                throw new ScannerException("PM100 Power Meter error: " + s);
            }
            return s;
        }

        /// <summary>
        /// Gets the power meter reading, averaged over number of readings.
        /// </summary>
        /// <param name="wavelength">laser wavelength.</param>
        /// <param name="numReadings">number of readings.</param>
        /// <returns>power level in microwatts, averaged over number of readings</returns>
        public double GetPower(double wavelength, int numReadings)
        {
            double powerMicroW = 0.0;
            PM100.StartInfo.FileName = Globals.PM100Dir + "\\PM100USB.exe";
            PM100.StartInfo.UseShellExecute = false;
            PM100.StartInfo.RedirectStandardOutput = true;
            PM100.StartInfo.CreateNoWindow = true;
            // The child gets two space-separated arguments, e.g. wavelength 532 and 10 readings
            // give "532 10".
            PM100.StartInfo.Arguments = String.Format("{0} {1}", wavelength, numReadings);
            PM100.Start();
            String pm100Output = PM100.StandardOutput.ReadToEnd();
            PM100.WaitForExit();
            if (pm100Output.ToLower().Contains("error"))
            {
                throw new ScannerException("PM100 Power Meter error: " + pm100Output);
            }
            StringReader sr = new StringReader(pm100Output);
            // Header lines beginning with '*' are skipped; Peek returns -1 at the end of the text,
            // which also ends the loop.
            while (sr.Peek() == '*')
            {
                sr.ReadLine();
            }

            for (int i = 0; i < numReadings; i++)
            {
                // If there are fewer lines than numReadings, ReadLine returns null and
                // Double.Parse throws.
                powerMicroW += Double.Parse(sr.ReadLine(), CultureInfo.InvariantCulture);
            }

            // Readings 10.0 and 12.0 with numReadings 2 give 22.0 / 2 = 11.0; numReadings 0 gives
            // 0.0 / 0, which is NaN.
            return powerMicroW / (double)numReadings;
        }
    }
}
