/*
 * Numeric helpers for scanner data: averages, spread, percentiles, line fits, binning, histograms,
 * CSV loading and gnuplot charts. Every statistic is computed on a double[]; the short[],
 * List<short> and List<double> overloads widen or copy their input into a new double[] and call
 * that core version, so edge-case behaviour is the same for every input type. Median and
 * percentile functions sort a copy and then hand it to the PreSorted versions, which expect
 * ascending input. The Plot methods write a CSV file, drive a gnuplot process through its standard
 * input, and in non-interactive mode wait for the EMF file it writes. LoadCSV and LoadCSVTable
 * split lines on the shared Delimiter and wrap any failure in a ScannerException with the message
 * id that BuildLogMsgs registers.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public static class Stats
    {
        /// <summary>
        /// Shared by LoadCSV and LoadCSVTable when they split lines; setting ValueDelimiter changes
        /// every later load in the process. Plot and ConvertTxt2Csv always write commas whatever
        /// this is set to.
        /// </summary>
        private static char Delimiter = ',';
        public static char ValueDelimiter
        {
            get {return Delimiter;} 
            set {Delimiter = value;}
        }

        /// <summary>
        /// Sums the elements and divides by the count, so an empty array gives 0/0 = NaN rather
        /// than an exception.
        /// </summary>
        public static double Mean(double[] data)
        {
            double Sum = 0;
            for (int i = 0; i < data.Length; i++)
                Sum += data[i];
            return Sum / data.Length;
        }
		/// <summary>
		/// The narrower overloads widen each value exactly into a new double[] and delegate, so
		/// results match the double[] version.
		/// </summary>
		public static double Mean(short[] data)
        {
            double[] localData = ConvertShortToDouble(data);
			return Mean(localData);
		}
		public static double Mean(List<short> data)
		{
			double[] localData = ConvertListToArray(data);			
			return Mean(localData);
		}
		
		public static double Mean(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Mean(localData);
		}
        
        
        /// <summary>
        /// Requires ascending order. An empty array returns 0.0. For an even count it averages the
        /// two middle values, e.g. [1,3,5,7]: rank 4, i = 2, (5 + 3) / 2 = 4. For an odd count it
        /// takes the middle one, e.g. [1,3,5]: i = 1 gives 3.
        /// </summary>
        public static double MedianPreSorted(double[] sortedData)
        {
            if (sortedData.Length == 0)
                return 0.0;

            int rank = sortedData.Length;
            int i = rank / 2;

            if (rank % 2 == 0)
                return ((double)sortedData[i] + (double)sortedData[i-1]) / 2.0;
            else
                return (double)sortedData[i];
        }
        
        
        public static double Median(double[] data)
        {
            // Sorts a copy so the caller's array keeps its order.
            double[] sortedList = new double[data.Length];
            data.CopyTo(sortedList, 0);
            Array.Sort(sortedList);
            return MedianPreSorted(sortedList);
		}
        public static double Median(short[] data)
        {
            double[] localData = ConvertShortToDouble(data);
			return Median(localData);
		}
		public static double Median(List<short> data)
		{
			double[] localData = ConvertListToArray(data);			
			return Median(localData);
		}
		
		public static double Median(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Median(localData);
		}

		
		public static double Min(double[] data)
        {
            // Starting at +Infinity means an empty array returns +Infinity. NaN elements never
            // compare less, so they are passed over.
            double Low = Double.PositiveInfinity;
            for (int i=0; i <= data.Length-1; i++)
            {
                if (data[i] < Low)
                    Low = data[i];
            }
            return Low;
        }

        public static double Min(short[] data)
        {
            double[] localData = new double[data.Length];
            localData = ConvertShortToDouble(data);
            return Min(localData);
		}

		public static uint Min(uint[] data)
		{
			// Starting at UInt32.MaxValue means an empty array returns UInt32.MaxValue.
			uint Low = UInt32.MaxValue;
			for (int i = 0; i <= data.Length - 1; i++)
			{
				if (data[i] < Low)
					Low = data[i];
			}
			return Low;
		}

		public static double Min(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return Min(localData);
		}
		public static double Min(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Min(localData);
		}


		public static double Max(double[] data)
        {
            // Mirror of Min: an empty array returns -Infinity, and NaN elements are passed over.
            double High = Double.NegativeInfinity;
            for (int i=0; i <= data.Length-1; i++)
            {
                if (data[i] > High)
                    High = data[i];
            }
            return High;
        }
        
        public static double Max(short[] data)
        {
            double[] localData = new double[data.Length];
            localData = ConvertShortToDouble(data);
            return Max(localData);
        }

		public static double Max(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return Max(localData);
		}
		public static double Max(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Max(localData);
		}

        /// <summary>
        /// Adds first, then multiplies: (v + constAdder) * constMultiplier, e.g. v = 10, adder -2,
        /// multiplier 3 gives 24. Results go into a new array and the input is left unchanged.
        /// </summary>
        public static double[] Rescale(double[] data, double constAdder, double constMultiplier)
        {
            double[] renormData = new double[data.Length];
            for (int i=0; i<data.Length; i++)
            {
                renormData[i] = (data[i] + constAdder) * constMultiplier;
            }
            return renormData;
        }
		public static List<double> Rescale(List<double> data, double constAdder, double constMultiplier)
		{
            List<double> renormData = new List<double>();
			foreach(double val in data)
			{
				renormData.Add((val + constAdder) * constMultiplier);
			}
			return renormData;
		}

        /// <summary>
        /// The arithmetic is done in double and then cast to short, which drops the fraction toward
        /// zero, e.g. (3 + 0) * 0.95 = 2.85 becomes 2.
        /// </summary>
        public static List<short> Rescale(List<short> data, double constAdder, double constMultiplier)
        {
            List<short> renormData = new List<short>();
            foreach (short val in data)
            {
				renormData.Add((short) ((val+ constAdder) * constMultiplier));
            }
			return renormData;
        }

        public static short[] Rescale(short[] data, double constAdder, double constMultiplier)
        {
            short[] renormData = new short[data.Length];
            double[] inData = new double[data.Length];
            inData = ConvertShortToDouble(data);
            for (int i = 0; i < inData.Length; i++)
            {
				// Same truncating cast as the List<short> overload.
				renormData[i] = (short)((inData[i] + constAdder) * constMultiplier);
            }
            return renormData;
        }

        /// <summary>
        /// Least-squares slope from running sums: (n·Σxy − Σx·Σy) / (n·Σx² − (Σx)²). Example x =
        /// [0,1,2], y = [1,3,5]: n = 3, Σxy = 13, Σx = 3, Σy = 9, Σx² = 5, giving (39 − 27) / (15 −
        /// 9) = 2. n comes from xData, so yData must have at least as many elements. Identical x
        /// values make the denominator 0.
        /// </summary>
        public static double Slope(double[] xData, double[] yData)
        {
            int max = xData.Length;
            double sumXY = 0.0, sumX = 0.0, sumY = 0.0, sumXX = 0.0;

            for (int i = 0; i < xData.Length; i++)
            {
                sumXY += xData[i] * yData[i];
                sumX += xData[i];
                sumY += yData[i];
                sumXX += xData[i] * xData[i];
            }

            double Slope = ((max * sumXY) - ((sumX * sumY))) / (max * sumXX - sumX * sumX);

            return Slope;
        }
        public static double Slope(List<double> xData, List<double> yData)
        {
			double[] xLocalData = new double[xData.Count];
			double[] yLocalData = new double[yData.Count];
            xLocalData = ConvertListToArray(xData);
            yLocalData = ConvertListToArray(yData);
            return Slope(xLocalData, yLocalData);
        }

		public static double SlopeAndIntercept(List<double> xData, List<double> yData, ref double intercept)
		{
			double[] xLocalData = new double[xData.Count];
			double[] yLocalData = new double[yData.Count];
			xLocalData = ConvertListToArray(xData);
			yLocalData = ConvertListToArray(yData);
			return SlopeAndIntercept(xLocalData, yLocalData, ref intercept);
		}
		/// <summary>
		/// Uses the same slope formula as Slope. The intercept (Σy − slope·Σx) / n makes the line
		/// pass through the point of means. In the Slope example it is (9 − 2·3) / 3 = 1, so y = 2x
		/// + 1. The slope is returned and the intercept comes back through the ref parameter.
		/// </summary>
		public static double SlopeAndIntercept(double[] xData, double[] yData, ref double intercept)
		{
			int max = xData.Length;
			double sumXY = 0.0, sumX = 0.0, sumY = 0.0, sumXX = 0.0;
			double slope;

			for (int i = 0; i < xData.Length; i++)
			{
				sumXY += xData[i] * yData[i];
				sumX += xData[i];
				sumY += yData[i];
				sumXX += xData[i] * xData[i];
			}

			slope = ((max * sumXY) - ((sumX * sumY))) / (max * sumXX - sumX * sumX);
			intercept = ((sumY) - (slope * sumX)) / max;

			return slope;
		}



		public static List<double> Residual(List<double> xData, List<double> yData)
        {
			double[] xLocalData = new double[xData.Count];
			double[] yLocalData = new double[yData.Count];
            xLocalData = ConvertListToArray(xData);
            yLocalData = ConvertListToArray(yData);
			return Residual(xLocalData, yLocalData).ToList();
        }

		/// <summary>
		/// Fits the line with SlopeAndIntercept, then gives each point's vertical distance from it,
		/// y − (slope·x + intercept). Points lying exactly on the line give 0.
		/// </summary>
		public static double[] Residual(double[] xData, double[] yData)
		{
			double slope = 0;
			double intercept = 0;
			slope = SlopeAndIntercept(xData, yData, ref intercept);
			double[] resultArr = new double[xData.Length];
			for (int cnt = 0; cnt < xData.Length; cnt++)
			{
				resultArr[cnt] = yData[cnt] - (xData[cnt] * slope) - intercept;
			}
			return resultArr;
		}

        /// <summary>
        /// Computes the Pearson correlation r = (n·Σxy − Σx·Σy) / sqrt((n·Σx² − (Σx)²)(n·Σy² −
        /// (Σy)²)) and returns it unsquared, so the sign is kept and the range is −1 to 1. With the
        /// Slope example data the result is 12 / sqrt(6·24) = 1. Constant x or y data gives 0/0 =
        /// NaN.
        /// </summary>
        public static double RSquared(double[] xData, double[] yData)
        {
            double sum_x = 0, 
                sum_y = 0,
                sum_x2 = 0,
                sum_y2 = 0,
                sum_xy = 0,
                n2 = 0;

            for (int i = 0; i < xData.Length; i++)
            {
                sum_xy += xData[i] * yData[i];
                sum_x += xData[i];
                sum_y += yData[i];
                sum_x2 += xData[i] * xData[i];
                sum_y2 += yData[i] * yData[i];
            }

            double a1 = sum_x * sum_x / xData.Length;
            double a2 = sum_y * sum_y / yData.Length;
            double axy = xData.Length * sum_xy - sum_x * sum_y;
            n2 = (xData.Length * sum_x2 - Math.Pow(sum_x, 2)) * (xData.Count() * sum_y2 - Math.Pow(sum_y, 2));
            return axy/Math.Sqrt(n2);
        }

		public static double RSquared(List<double> xData, List<double> yData)
        {
			double[] xLocalData = new double[xData.Count];
			double[] yLocalData = new double[yData.Count];
            xLocalData = ConvertListToArray(xData);
            yLocalData = ConvertListToArray(yData);
            return RSquared(xLocalData, yLocalData);
        }

        /// <summary>
        /// The fixed Percentile1/5/95/99 wrappers pass p on a 0–100 scale to Percentile, which
        /// sorts a copy first.
        /// </summary>
        public static double Percentile1(double[] data)
        {
            return Percentile(data, 1);
        }
        public static double Percentile1(short[] data)
        {
            double[] localData = ConvertShortToDouble(data);
            return Percentile1(localData);
        }
		public static double Percentile1(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile1(localData);
        }
        
		public static double Percentile1(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile1(localData);
		}

        public static double Percentile5(double[] data)
        {
            return Percentile(data, 5);
        }
        public static double Percentile5(short[] data)
        {
            double[] localData = ConvertShortToDouble(data);
            return Percentile5(localData);
        }
		public static double Percentile5(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile5(localData);
		}

		public static double Percentile5(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile5(localData);
		}

        public static double Percentile99(double[] data)
        {
            return Percentile(data, 99);
        }
        public static double Percentile99(short[] data)
        {
            double[] localData = ConvertShortToDouble(data);
            return Percentile99(localData);
        }
		public static double Percentile99(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile99(localData);
		}
        
		public static double Percentile99(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile99(localData);
		}

        public static double Percentile95(double[] data)
        {
            return Percentile(data, 95);
        }
        public static double Percentile95(short[] data)
        {
            double[] localData = ConvertShortToDouble(data);
            return Percentile95(localData);
        }
		public static double Percentile95(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile95(localData);
		}
		public static double Percentile95(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return Percentile95(localData);
		}

        public static double PercentileN(List<short> data, double n)
        {
            double[] localData = ConvertListToArray(data);
            return PercentileN(localData, n);
        }
        public static double PercentileN(List<double> data, double n)
        {
            double[] localData = ConvertListToArray(data);
            return PercentileN(localData, n);
        }
        /// <summary>
        /// n is a percent on a 0–100 scale, not a fraction.
        /// </summary>
        public static double PercentileN(double[] data, double n)
        {
            return Percentile(data, n);
        }
        public static double PercentileN(short[] data, double n)
        {
            double[] localData = ConvertShortToDouble(data);
            return PercentileN(localData, n);
        }
        public static double COV(double[] data)
        {
            // A mean of exactly 0 returns 0.0 instead of dividing by zero. A negative mean gives a
            // negative result, because StdDev is never negative.
            double Mean = UtilLib.Stats.Mean(data);
            if (Mean == 0)
                return 0.0;
            return UtilLib.Stats.StdDev(data) / Mean;
        }
        public static double COV(List<double> data)
        {
            double[] localData = ConvertListToArray(data);
            return COV(localData);
        }
        public static double IQR(List<double> data)
        {
            double[] localData = ConvertListToArray(data);
            return IQR(localData);
        }

        public static double IQR(double[] data)
        {
            // Each Percentile call sorts its own copy, so the data is sorted twice.
            return Percentile(data, 75) - Percentile(data, 25);
        }
        
        /// <summary>
        /// Sample variance by the shortcut formula (Σx² − n·mean²) / (n − 1). Example [2,4,6]: Σx²
        /// = 56, n·mean² = 3·16 = 48, so 8 / 2 = 4.
        /// </summary>
        public static double Variance(double[] data)
        {
            double SumOfSq = 0;
            double Mean = UtilLib.Stats.Mean(data);

            for (int i = 0; i < data.Length; i++)
            {
                SumOfSq += Math.Pow(data[i], 2);
            }
            double Var = (SumOfSq - (data.Length * Math.Pow(Mean, 2))) / (data.Length - 1);
            // For near-constant data the subtraction can cancel to a tiny negative value through
            // rounding. Clamping to 0 keeps StdDev's square root from returning NaN.
            if (Var < 0)
                return 0.0;
            return Var;
        }

        public static double Variance(short[] data)
        {
            double[] localData = new double[data.Length];
            localData = ConvertShortToDouble(data);
            return Variance(localData);
        }
		public static double Variance(List<short> data)
		{
			double[] localData = ConvertListToArray(data);
			return UtilLib.Stats.Variance(localData);
        }

		public static double Variance(List<double> data)
		{
			double[] localData = ConvertListToArray(data);
			return UtilLib.Stats.Variance(localData);
		}

		public static double StdDev(double[] data)
        {
            // Square root of the (n − 1) sample variance, so it inherits the clamp to 0.
            return Math.Sqrt(UtilLib.Stats.Variance(data));
        }

        public static double StdDev(short[] data)
        {
            double[] localData = new double[data.Length];
            localData = ConvertShortToDouble(data);
            return StdDev(localData);
        }
		public static double StdDev(List<short> data)
		{
			return StdDev(ConvertListToArray(data));
        }

		public static double StdDev(List<double> data)
		{
			return StdDev(ConvertListToArray(data));
		}

		/// <summary>
		/// Replaces each run of BinFactor consecutive values with their average. The output length
		/// uses integer division, so leftover values at the end are summed but never stored.
		/// Example [1,2,3,4,5,6,7] with factor 3 gives [2,5], and the 7 is dropped.
		/// </summary>
		public static double[] Bin(double[] data, int BinFactor)
        {
            double[] BinData = new double[data.Length / BinFactor];
            double tmp = 0.0;
            for (int i = 0; i < data.Length; i++)
            {
                tmp += data[i];
                if ((i + 1) % BinFactor == 0)
                {
                    BinData[i / BinFactor] = tmp / BinFactor;
                    tmp = 0.0;
                }
            }
            return BinData;
        }
 
        // these two functions return true if the value is within a range of the target value        
        // for the relative version of this function, define the range as the relative max value
        public static bool InRelativeRange(double data, double expectedVal, double range)
        {
            // An expected value of 0 cannot be divided by, so range is then treated as an absolute
            // tolerance. Otherwise the test is relative and strict: data 105, expected 100, range
            // 0.05 gives 0.05 < 0.05, which is false.
            if (expectedVal == 0.0)
                return InRange(data, expectedVal, range);
            return (Math.Abs((data - expectedVal) / expectedVal) < range);
        }
        // for the absolute version of this function, define the range the absolute max value
        public static bool InRange(double data, double expectedVal, double range)
        {
            // Strict comparison: a difference exactly equal to range is out of range.
            return (Math.Abs(data - expectedVal) < range);
        }

        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            // Registers the error message for id 202440705, the same id that LoadCSV and
            // LoadCSVTable pass, together with the file path, to ScannerException.
            LogMsg.LogScope U = LogMsg.LogScope.Utilities;
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, U, 202440705, "Load CSV file '{0}' failed."));

        }

        /// <summary>
        /// Prepares text for gnuplot's single-quoted strings: line breaks become spaces so a
        /// command stays on one line, and each ' is doubled, which is how gnuplot escapes a quote
        /// inside '...'. null is passed back unchanged.
        /// </summary>
        private static string GnuPlotQuote(string text)
        {
            if (text == null)
                return text;
            return text.Replace("\r", " ").Replace("\n", " ").Replace("'", "''");
        }

        /// <summary>
        /// Plots several series against one axis. Column 1 of the CSV holds yData and is used as
        /// the horizontal axis, and each xData array becomes a further column and a separate line.
        /// A null xData writes and plots yData alone.
        /// </summary>
        public static void Plot(List<double[]> xData, double[] yData, string fileName, string xLabel, string yLabel, string[] dataHeader, bool interactive, bool showFile)
        {
            // Dump data to a CSV file
            string csvFile = fileName + ".csv";
            string emfFile = fileName + ".emf";
            using (StreamWriter outCsv = new StreamWriter(csvFile))
            {
                // Write header
                outCsv.Write("#");
                // The header row starts with '#', which gnuplot treats as a comment, so it is
                // skipped when the data is plotted.
                foreach (string hdr in dataHeader)
                    outCsv.Write("," + hdr);
                outCsv.Write("\n");
                // Write the data
                for (int i = 0; i < yData.Length; i++)
                {
                    if (xData == null)
                        outCsv.WriteLine(yData[i]);
                    else
                    {
                        outCsv.Write(String.Format("{0}", yData[i]));
                        // Every xData array must have at least yData.Length elements, because row
                        // i reads xData[j][i].
                        for (int j = 0; j < xData.Count; j++)
                            outCsv.Write(String.Format(",{0}", xData[j][i]));
                    }
                    outCsv.Write("\n");
                }
            }

            // Start a process to send data to gnuplot
            Process gnuPlot;
            gnuPlot = new Process();
            // The executable is looked up under Globals.GnuPlotDir. UseShellExecute must be false
            // for the standard input redirection below, which is how the plot commands are sent.
            gnuPlot.StartInfo.FileName = Globals.GnuPlotDir + "\\pgnuplot.exe";
            gnuPlot.StartInfo.UseShellExecute = false;
            gnuPlot.StartInfo.RedirectStandardInput = true;
            // -persist keeps gnuplot's plot window open after it reaches end of input, which
            // matters in interactive mode.
            gnuPlot.StartInfo.Arguments = "-persist";
            gnuPlot.StartInfo.CreateNoWindow = true;
            gnuPlot.Start();
            StreamWriter gnuPlotInput = gnuPlot.StandardInput;

            // Make line graph with axis labels of labelX and labelY
            gnuPlotInput.WriteLine("set xlabel '{0}'", GnuPlotQuote(xLabel));
            gnuPlotInput.WriteLine("set ylabel '{0}'", GnuPlotQuote(yLabel));
            gnuPlotInput.WriteLine("set title '{0}'", GnuPlotQuote(Path.GetFileNameWithoutExtension(csvFile)));
            gnuPlotInput.WriteLine("set key off");
            gnuPlotInput.WriteLine("set datafile separator ','", xLabel);
            if (!interactive)
            {
                // Non-interactive mode renders to a 640×480 EMF file instead of a window.
                gnuPlotInput.WriteLine("set terminal emf size 640,480 font 'Calibri,10'");
                gnuPlotInput.WriteLine("set output '{0}'", GnuPlotQuote(emfFile));
                // Joins the headers with " // " and drops the leading separator, e.g. "A", "B"
                // gives " // A // B" and then "A // B". This is drawn as a small rotated label in
                // the corner.
                string tmp = "";
                foreach (string hdr in dataHeader)
                    tmp += " // " + hdr;
                if (tmp != "")
                    tmp = tmp.Substring(4);
                gnuPlotInput.WriteLine("set label 1 '{0}' at screen 0.01,0.01 font 'Calibri,8' rotate", GnuPlotQuote(tmp));
                gnuPlotInput.WriteLine("show label 1");
            }
            if (xData == null)
            {
                gnuPlotInput.WriteLine("plot '{0}' with lines", GnuPlotQuote(csvFile));
            }
            else
            {
                // The horizontal range runs from the first to the last yData value, since column 1
                // (yData) is the x coordinate.
                gnuPlotInput.WriteLine("set xrange[{0}:{1}]", yData[0], yData[yData.Length - 1]);
                string cmd = string.Format("plot ");
                for (int i = 0; i < xData.Count; i++)
                {
                    // Series i reads column i + 2 and takes its title from dataHeader[i + 1],
                    // because dataHeader[0] names column 1. dataHeader therefore needs xData.Count
                    // + 1 entries. Two series produce "plot 'f.csv' using 1:2 title 'B' with
                    // lines, 'f.csv' using 1:3 title 'C' with lines".
                    cmd += string.Format(" '{0}' using 1:{1} title '{2}' with lines", GnuPlotQuote(csvFile), i + 2, GnuPlotQuote(dataHeader[i + 1]));
                    if (i < xData.Count - 1)
                        cmd += ",";
                }
                gnuPlotInput.WriteLine(cmd);
            }
            if (!interactive)
            {
                // "set output" makes gnuplot finish and close the EMF file before "exit".
                gnuPlotInput.WriteLine("set output");
                gnuPlotInput.WriteLine("exit");
            }
            // Cleanup!
            gnuPlot.StandardInput.Close();
            // Closing standard input sends end of input to gnuplot, so it runs the queued commands
            // and then quits or, with -persist, leaves its window open.
            gnuPlotInput.Close();

            if (!interactive)
            {
				// gnuplot runs on its own, so the EMF file appears only later. This polls every
				// 100 ms up to 200 times (about 20 s) and then throws if the file still does not
				// exist.
				int maxTries = 200;
                for (int i = 0; i < maxTries; i++)
                {
                    Thread.Sleep(100);
                    if (File.Exists(emfFile))
                        break;
                }
                if (!File.Exists(emfFile))
                    throw new System.ApplicationException("Unknown error while creating plot, no graphics file created");
                // Opens the EMF file with its associated viewer.
                if (showFile)
                    Process.Start(emfFile);
            }
        }

        /// <summary>
        /// Single-series version: xData, if given, is column 1 and yData column 2. Without xData
        /// only yData is written and plotted.
        /// </summary>
        public static void Plot(double[] xData, double[] yData, string fileName, string xLabel, string yLabel, string[] dataHeader, bool interactive, bool showFile)
        {
            // Dump data to a CSV file
            string csvFile = fileName + ".csv";
            string emfFile = fileName + ".emf";
            using (StreamWriter outCsv = new StreamWriter(csvFile))
            {
				// Write the header
                foreach (string hdr in dataHeader)
                    outCsv.WriteLine("#," + hdr);

                // Each header was written as its own "#,"-prefixed line above the data, so gnuplot
                // skips every one of them as a comment.
                for (int i = 0; i < yData.Length; i++)
                {
                    if (xData == null)
                        outCsv.WriteLine(yData[i]);
                    else
                        outCsv.WriteLine(string.Format("{0},{1}", xData[i], yData[i]));
                }
            }

            // Start a process to send data to gnuplot
            Process gnuPlot;
            gnuPlot = new Process();
            gnuPlot.StartInfo.FileName = Globals.GnuPlotDir + "\\pgnuplot.exe";
            gnuPlot.StartInfo.UseShellExecute = false;
            gnuPlot.StartInfo.RedirectStandardInput = true;
            gnuPlot.StartInfo.Arguments = "-persist";
            gnuPlot.StartInfo.CreateNoWindow = true;
            gnuPlot.Start();
            StreamWriter gnuPlotInput = gnuPlot.StandardInput;

            // Make line graph with axis labels of labelX and labelY
            gnuPlotInput.WriteLine("set xlabel '{0}'", GnuPlotQuote(xLabel));
            gnuPlotInput.WriteLine("set ylabel '{0}'", GnuPlotQuote(yLabel));
            gnuPlotInput.WriteLine("set title '{0}'", GnuPlotQuote(Path.GetFileNameWithoutExtension(csvFile)));
            gnuPlotInput.WriteLine("set key off");
            gnuPlotInput.WriteLine("set datafile separator ','", xLabel);
            if (!interactive)
            {
                gnuPlotInput.WriteLine("set terminal emf size 640,480 font 'Calibri,10'");
                gnuPlotInput.WriteLine("set output '{0}'", GnuPlotQuote(emfFile));
                string tmp = "";
                foreach (string hdr in dataHeader)
                    tmp += " // " + hdr;
                if (tmp != "")
                    tmp = tmp.Substring(4);
                gnuPlotInput.WriteLine("set label 1 '{0}' at screen 0.01,0.01 font 'Calibri,8' rotate", GnuPlotQuote(tmp));
                gnuPlotInput.WriteLine("show label 1");
            }
            if (xData == null)
                gnuPlotInput.WriteLine("plot '{0}' with lines", GnuPlotQuote(csvFile));
            else
                gnuPlotInput.WriteLine("plot '{0}' using (column(1)):(column(2)) with lines", GnuPlotQuote(csvFile));
            if (!interactive)
            {
                gnuPlotInput.WriteLine("set output");
				Thread.Sleep(200);
                gnuPlotInput.WriteLine("exit");
            }
            // Cleanup!
            gnuPlot.StandardInput.Close();
            gnuPlotInput.Close();

            if (!interactive)
            {
                // Waits up to 500 × 100 ms (about 50 s) for the EMF file before throwing.
                int tryMax = 500;
                for (int i = 0; i <tryMax; i++)
                {
                    Thread.Sleep(100);
                    if (File.Exists(emfFile))
                        break;
                }
                if (!File.Exists(emfFile))
                    throw new System.ApplicationException("Unknown error while creating plot, no graphics file created");
                if (showFile)
                    Process.Start(emfFile);
            }
        }


        /// <summary>
        /// Counts ascending data into numBins bins whose centres run evenly from minBin to maxBin,
        /// and returns the centres through bins. A bin covers [centre − width/2, centre + width/2).
        /// Values below the first lower edge are skipped, and counting stops once the last bin is
        /// passed, so values above maxBin + width/2 are not counted.
        /// </summary>
        public static double[] Histogram(double[] presortedData, int numBins, double minBin, double maxBin, ref double[] bins)
        {
            // Divides by numBins − 1 so that the first and last centres fall exactly on minBin and
            // maxBin. Example: minBin 0, maxBin 4, 5 bins gives width 1 and centres 0,1,2,3,4, so
            // bin 0 counts values in [-0.5, 0.5).
            double binWidth = (maxBin - minBin) / (numBins - 1);
            double[] histPts = new double[numBins];

            int datZero = 0;
            int binNum = 0;

            // Build labels
            bins = new double[numBins];
            for (binNum = 0; binNum < numBins; binNum++)
                bins[binNum] = minBin + binWidth * binNum;

            // Move past any outlying data below minimum bin
            binNum = 0;
            // Relies on the data being sorted: once a value reaches the first lower edge, no later
            // value can be below it.
            while (datZero < presortedData.Length && presortedData[datZero] < (minBin - (binWidth / 2)))
                datZero++;

            // Build bins
            while (datZero < presortedData.Length)
            {
                // Each value is counted in the current bin while it is below that bin's upper
                // edge. Otherwise the code moves on to the next bin and tests the same value
                // again.
                while (presortedData[datZero] < (bins[binNum] + (binWidth / 2)))
                {
                    histPts[binNum]++;
                    datZero++;
                    if (datZero >= presortedData.Length)
                        return histPts;
                }
                binNum++;
                if (binNum >= numBins)
                    return histPts;
            }

            // Return data
            return histPts;
        }

        /// <summary>
        /// Reads a numeric CSV file into lists keyed by the names on its first line. For a file
        /// written by the first Plot overload with comma delimiters, the first key is "#".
        /// </summary>
        public static Dictionary<string, List<double>> LoadCSV(string filePath)
        {
            Dictionary<string, List<double>> csvDict = new Dictionary<string, List<double>>();
            try
            {
                using (StreamReader inFile = new StreamReader(filePath))
                {
                    // Get our header from the comment line
                    string[] inArray = inFile.ReadLine().Split(Delimiter);
                    // datLists keeps the columns in header order so that field i can be matched to
                    // its list by position. Duplicate header names make Dictionary.Add throw, and
                    // that error is wrapped like any other load failure.
                    List<List<double>> datLists = new List<List<double>>();
                    foreach(string key in inArray)
                    {
                        csvDict.Add(key, new List<double>());
                        datLists.Add(csvDict[key]);
                    }

                    // read in the data
                    while (inFile.Peek() != -1)
                    {
                        // A row with more fields than the header makes datLists[i] throw. Fields
                        // that fail to parse, including empty ones, are skipped, so column lists
                        // can end up with different lengths and rows no longer line up.
                        inArray = inFile.ReadLine().Split(Delimiter);
                        for (int i = 0; i < inArray.Length; i++)
                        {
                            double tmp;
                            // Invariant culture means '.' is always the decimal point, whatever
                            // the machine's locale.
                            if (double.TryParse(inArray[i], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp))
                                datLists[i].Add(tmp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is reported under the same message id with the file path,
                // including a missing file and an empty file (ReadLine returns null, so Split
                // fails).
                throw new ScannerException(202440705, e, filePath);
            }
            return csvDict;
        }

        /// <summary>
        /// Same layout as LoadCSV, but keeps the text of each field. After the header, lines
        /// starting with '#' are skipped and empty fields are dropped, so columns can differ in
        /// length. The first line is always taken as the header, even if it starts with '#'.
        /// </summary>
        public static Dictionary<string, List<string>> LoadCSVTable(string filePath)
        {
            Dictionary<string, List<string>> csvDict = new Dictionary<string, List<string>>();
            try
            {
                using (StreamReader inFile = new StreamReader(filePath))
                {
                    // Get our header from the comment line
                    string[] inArray = inFile.ReadLine().Split(Delimiter);
                    List<List<string>> datLists = new List<List<string>>();
                    foreach (string key in inArray)
                    {
						csvDict.Add(key, new List<string>());
                        datLists.Add(csvDict[key]);
                    }

                    // read in the data
                    while (inFile.Peek() != -1)
                    {
						string line = inFile.ReadLine();
   						if (line.StartsWith("#"))
 						    continue;
						inArray = line.Split(Delimiter);
						for (int i = 0; i < inArray.Length; i++)
                        {
							if (inArray[i].Length > 0)
							{
							    datLists[i].Add(inArray[i]);
							}
						}
					}
				}
            }
            catch (Exception e)
            {
                throw new ScannerException(202440705, e, filePath);
            }
            return csvDict;
        }

        /// <summary>
        /// Writes a copy of a tab-separated text file with every tab replaced by a comma, and
        /// returns the path of the new file.
        /// </summary>
        public static string ConvertTxt2Csv(string InFile)
        {
            System.Text.StringBuilder InDataLine = new System.Text.StringBuilder();
            StreamReader objreader = new StreamReader(InFile);
            string file_Ext = Path.GetExtension(InFile);
            // String.Replace swaps every occurrence of the extension text in the path, not just
            // the one at the end. A path with no extension gives an empty old value, which makes
            // Replace throw.
            string OutFile = InFile.Replace(file_Ext, ".csv");
            using (StreamWriter objwriter = new StreamWriter(OutFile))
            {
                // Peek returns -1 at end of file, which ends the loop.
                while (objreader.Peek() > 0)
                {
                    InDataLine.Append(objreader.ReadLine());            // Read unformatted data
                    InDataLine.Replace('\t', ',');                      // Setup CSV: substitute ',' for tab
                    objwriter.WriteLine(InDataLine);         // Write Output
                    // The builder is cleared after each line so it holds only one line at a time.
                    InDataLine.Remove(0, InDataLine.Length);      // We do a Remove and Append cuz we can
                }
            }
            objreader.Close();
            return OutFile;
        }

        private static double[] ConvertShortToDouble(short[] convData)
        {
            double[] localData = new double[convData.Length];
			for (int i = 0; i < convData.Length; i++)
            {
                localData[i] = (double) convData[i];
            }
            return localData;
        }

		 /// <summary>
		 /// Copies the list out and widens each short exactly into a double.
		 /// </summary>
		 public static double[] ConvertListToArray(List<short> convData)
        {
			short[] contStore = new short[convData.Count];
			double[] localData = new double[convData.Count];
			contStore = convData.ToArray();
            for (int i = 0; i < contStore.Length; i++)
                localData[i] = contStore[i];
            return localData;
        }

        public static double[] ConvertListToArray(List<double> convData)
        {
			// ToArray returns a new array, so callers that sort it do not reorder the list.
			return convData.ToArray();
		}

        /// <summary>
        /// Percentile of ascending data, found by interpolating linearly between the two values
        /// around the 1-based rank pj = (p/100)(n − 1) + 1. Example n = 5, p = 90: pj = 4.6, so the
        /// result lies 0.6 of the way from sorted[3] to sorted[4]. With p = 50 and n = 5, pj = 3
        /// gives sorted[2], the median.
        /// </summary>
        public static double PercentilePreSorted(double[] sortedData, double p)
        {

            // p of 100 or more returns the largest value without interpolating.
            if (p >= 100.0)
                return sortedData[sortedData.Length - 1];

            if (sortedData.Length == 1)
                return sortedData[0];

            // px only decides which branch is taken. When (n + 1)·p/100 is below 1, the first two
            // values are used. Example n = 5, p = 1: px = 0.06, pj = 1.04, so the result is 4% of
            // the way from sorted[0] to sorted[1].
            double px = (sortedData.Length + 1) * p / 100.0;
            double kx, kp;

            double pj = (p / 100.0) * (sortedData.Length - 1) + 1.0;
            if (px >= 1.0)
            {
                kx = sortedData[(int)(Math.Floor(pj) - 1)];
                kp = sortedData[(int)(Math.Floor(pj))];
            }
            else
            {
                kx = sortedData[0];
                kp = sortedData[1];
            }

            // Equal neighbours give that value directly, without interpolating.
            if (kx == kp)
                return kx;

            // h is the fractional part of the rank, in [0, 1), and sets how far to move from kx
            // toward kp.
            double h = pj - Math.Floor(pj);

            return kx + h * (kp - kx);
        }
        
        private static double Percentile(double[] data, double p)
        {
            // Sorts a copy so the caller's array keeps its order.
            double[] sortedList = new double[data.Length];
            data.CopyTo(sortedList, 0);
            Array.Sort(sortedList);
            return PercentilePreSorted(sortedList, p);
        }

    }
}
