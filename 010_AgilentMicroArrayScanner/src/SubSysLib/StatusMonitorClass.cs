/*
 * Samples a chosen set of lexicon status entries on every status update and turns each sample into
 * one CSV row, with elapsed seconds in the first column. One of the two Configure overloads must
 * run first: it picks the entries, writes the header into the row buffer, sets the rate and
 * restarts the stopwatch. GetStatusUpdate appends rows to the buffer and hands them to the Logger
 * in batches of 100, and CloseLogFile hands over the rest before the file closes. PlotSMLog reads
 * the header of the last log file and pipes gnuplot commands to an external process, either
 * showing a window or writing an EMF image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;

using System.Diagnostics;
using System.Threading;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    public class StatusMonitorClass : SubSystem
    {
        /// <summary>
        /// Row buffer: after Configure it holds the header line, then data rows, until it is handed
        /// to the Logger and replaced.
        /// </summary>
        StringBuilder m_SB = new StringBuilder();
        string m_LastLogFile = "";

        /// <summary>
        /// Counts data rows added since the last hand-over; the header is not counted, so the first
        /// batch holds the header plus 100 rows.
        /// </summary>
        int m_Lines = 0;

        public List<LexiconEntry> LexiconEntries { get; private set; } = new List<LexiconEntry>();
        /// <summary>
        /// A rate of zero makes GetStatusUpdate write nothing, even when entries are configured.
        /// </summary>
        public int Rate { get; private set; }

        /// <summary>
        /// Restarted by each Configure, so timestamps are seconds since configuration, not since
        /// the process started.
        /// </summary>
        Stopwatch m_SW = new Stopwatch();
        
        /// <summary>
        /// Takes the entries from the logger policy's names, in their order, as header columns and
        /// sampled entries. Rows go to the status monitor file the logger already has open.
        /// </summary>
        public override void Configure(Config cfg)
        {
            StringBuilder rez = new StringBuilder("TimeStamp,");
            LexiconEntries = new List<LexiconEntry>();

            // With no names the method returns early: LexiconEntries stays empty, so no rows are
            // produced, while m_SB and Rate keep their earlier values.
            if (Logger.Instance.Policy.StatusMonitorFQNames.Count == 0) return;


            foreach (string FQName in Logger.Instance.Policy.StatusMonitorFQNames)
            {
                LexiconEntry lEntry = m_Lex[FQName];
                // Entries not flagged as status items are rejected; entries added before the throw
                // stay in LexiconEntries.
                if (lEntry.Attr.Status == false)
                {
                    throw new ScannerException(202375426, FQName);
                }
                LexiconEntries.Add(lEntry);
                rez.Append(lEntry.FQName + ",");
            }

            m_SB = new StringBuilder();
            // The trailing comma is trimmed, so with entries A and B the header reads
            // "TimeStamp,A,B".
            m_SB.AppendLine(rez.ToString().TrimEnd(new char[] { ',' }));
            
            Rate = Logger.Instance.Policy.StatusMonitorRate;
            
            m_SW.Reset();
            m_SW.Start();
        }

        /// <summary>
        /// Same header building as the override, but entries come from byte codes, the rate is
        /// written back into the logger policy, and this overload opens the file itself.
        /// </summary>
        public void Configure(List<int> byteCodes, string filePath, int rate)
        {
            StringBuilder rez = new StringBuilder("TimeStamp,");
            LexiconEntries = new List<LexiconEntry>();

            if (byteCodes.Count == 0) return;

            foreach (int byteCode in byteCodes)
            {
                LexiconEntry lEntry = m_Lex[byteCode];
                if (lEntry.Attr.Status == false)
                {
                    throw new ScannerException(202375426, lEntry.FQName);
                }
                LexiconEntries.Add(lEntry);
                rez.Append(lEntry.FQName + ",");
            }

            m_SB = new StringBuilder();
            m_SB.AppendLine(rez.ToString().TrimEnd(new char[] { ',' }));

            Rate = rate;
            Logger.Instance.Policy.StatusMonitorRate = Rate;
            Logger.Instance.OpenSMLogFile(Globals.Expand(filePath));

            // The expanded path is kept, so PlotSMLog opens the file written.
            m_LastLogFile = Globals.Expand(filePath);

            m_SW.Reset();
            m_SW.Start();
        }

        public void CloseLogFile()
        {
            // Rows buffered since the last hand-over go to the file before it closes.
            Logger.Instance.LogStatusMonitor(m_SB.ToString());
            // The buffer and counter are reset so a later Configure starts without old rows.
            m_SB = new StringBuilder();
            m_Lines = 0;
            Logger.Instance.CloseSMLogFile();
        }

        public override SS GetID() { return SS.SSStatusMonitor; }

        public void AlternatePlotFileSource(string fileName, int[] plotCols, double[] plotColScales, string yLabel, bool interactive, bool showFile)
        {
            // The log path is swapped in only for the plot and restored once PlotSMLog returns.
            string oldLastLogFile = m_LastLogFile;
            m_LastLogFile = fileName;

            PlotSMLog(plotCols, plotColScales, yLabel, interactive, showFile);

            m_LastLogFile = oldLastLogFile;
        }

        private static string QuoteForGnuplot(string value)
        {
            // Gnuplot single-quoted strings escape a quote by doubling it; null becomes an empty
            // string.
            return value == null ? "" : value.Replace("'", "''");
        }

        public void PlotSMLog(int[] plotCols, double[] plotColScales, string yLabel, bool interactive, bool showFile)
        {
            // The image name is the log path plus ".emf", for example "run.csv" gives
            // "run.csv.emf".
            string plotFile = m_LastLogFile + ".emf";

            //Get column labels
            string[] columnLabels;
            using (System.IO.StreamReader inputFile = new System.IO.StreamReader(m_LastLogFile))
            {               
                // Labels come from the header row, so label 0 is TimeStamp and matches gnuplot
                // column 1.
                columnLabels = inputFile.ReadLine().Split(new char[] { ',' });                
            }
            //Check plotCol and Scale count
            if (plotCols.Length != plotColScales.Length)
            {
                throw new ApplicationException("Error while creating plot: Number of columns requested != number of column scaling factors provided.");
            }
            //Create a process to execute command line program
            System.Diagnostics.Process gnuplot = new System.Diagnostics.Process();
            gnuplot.StartInfo.FileName = Globals.GnuPlotDir + "\\pgnuplot.exe";
            gnuplot.StartInfo.UseShellExecute = false;
            // Commands are sent through redirected stdin instead of a script file.
            gnuplot.StartInfo.RedirectStandardInput = true;

            // -persist keeps the plot window open after gnuplot finishes reading its input.
            gnuplot.StartInfo.Arguments = "-persist";
            gnuplot.Start();

            System.IO.StreamWriter std_input = gnuplot.StandardInput;
            std_input.WriteLine("set xlabel 'Time (seconds)'");
            std_input.WriteLine("set ylabel '{0}'", QuoteForGnuplot(yLabel));
            std_input.WriteLine("set title '{0}'", QuoteForGnuplot(System.IO.Path.GetFileName(m_LastLogFile)));

            std_input.WriteLine("set datafile separator ','");

            if (!interactive)
            {
                // Without interactive mode, output goes to a fixed-size EMF file instead of a
                // window.
                std_input.WriteLine("set terminal emf size 640,480 font 'Calibri,10'");
                std_input.WriteLine("set output '{0}'", QuoteForGnuplot(plotFile));

            }
            
            // Each curve sits on its own line joined by ", \" continuations, so all curves form
            // one plot command.
            std_input.WriteLine("plot \\");
            for (int i = 0; i < plotCols.Length; i++)
            {
                // Plot columns are 1-based: with 3 labels, column 3 passes and column 4 throws.
                if (plotCols[i] > columnLabels.Length)
                {
                    throw new ApplicationException(String.Format("Error while creating plot: Requested plot column {0}, number of columns is {1}",plotCols[i],columnLabels.Length));
                }
                // X is column 1 (seconds) and Y is the chosen column times its scale; the
                // invariant culture prints 0.5 rather than "0,5", which gnuplot could not parse.
                // The title is the header label at index column minus one.
                std_input.Write("  '{0}' using (column(1)):(column({1})*{2}) title '{3}' with lines",
                    QuoteForGnuplot(m_LastLogFile), plotCols[i], plotColScales[i].ToString(System.Globalization.CultureInfo.InvariantCulture), QuoteForGnuplot(columnLabels[plotCols[i]-1]));
                
                if (i < plotCols.Length - 1)
                {
                    std_input.WriteLine(", \\");
                }
                else
                {
                    std_input.WriteLine("");
                }
            }

            if (!interactive)
            {
                // "set output" closes the EMF file so it is complete before gnuplot exits.
                std_input.WriteLine("set output");
                std_input.WriteLine("exit");
            }
            gnuplot.StandardInput.Close();
            std_input.Close();

            if (!interactive)
            {
                int i;
                int n = 50;

                // Polls for the image up to 50 times at 100 ms, about 5 seconds, before giving up.
                for (i = 0; i < n; i++)
                {
                    Thread.Sleep(100);
                    if (System.IO.File.Exists(plotFile))
                    {
                        break;
                    }
                }

                if (!System.IO.File.Exists(plotFile))
                {
                    throw new ApplicationException("Unknown error while creating plot, no graphics file created");
                }

                if (showFile)
                {
                    // Opens the image with the shell's default handler for EMF files.
                    Process.Start(plotFile);
                }
            }
        }

        protected override void GetStatusUpdate()
        {
            // The base call refreshes m_MyStatus, so every value read below comes from this one
            // snapshot.
            base.GetStatusUpdate();
            
            if (LexiconEntries.Count == 0 | Rate == 0) return;
            //TimeStamp,

            StringBuilder strLine = new StringBuilder((m_SW.ElapsedMilliseconds / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",");
            // One field per entry in header order after the elapsed seconds, for example 1500 ms
            // gives "1.5".
            foreach (LexiconEntry logField in LexiconEntries)
            {
                // The top two bits of the byte code pick the format: 0x00 integer, 0x40 float,
                // 0x80 a field packed in a 32-bit word, 0xC0 left empty. For example 0x45 & 0xC0 =
                // 0x40, so it is read as a float.
                string sLine = "";
                //GetLong, else
                if ((logField.ByteCode & 0xC0) == 0)
                {
                    if (logField.Attr.EnumeratedStatusVal == true)
                    {
                        int enumVal = m_MyStatus.GetIntValue(logField.ByteCode);
                        // An enumerated value is itself a lexicon byte code, and its ParamName is
                        // written; zero is shown as "N/A".
                        if (enumVal != 0)
                        {
                            LexiconEntry enumerationEntry = ScannerLexicon.Instance[enumVal];
                            sLine = enumerationEntry.ParamName;
                        }
                        else
                        {
                            sLine = "N/A";
                        }
                    }
                    else
                    {
                        sLine = m_MyStatus.GetIntValue(logField.ByteCode).ToString();
                    }
                }
                else if ((logField.ByteCode & 0xC0) == 0x40)
                {
                    sLine = m_MyStatus.GetFloatValue(logField.ByteCode).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else if ((logField.ByteCode & 0xC0) == 0x80) //UInt32Value Packing types
                {
                    int offset = 0;
                    LexiconEntry checkDataType = logField;
                    //we need to get to the bytecode that contains the 32 bit value
                    while (checkDataType.Attr.HighBitPos != 31)
                    {
                        offset++;
                        checkDataType = ScannerLexicon.Instance[logField.ByteCode - offset];
                    }
                    //Get entire ulong value
                    UInt32 packedVal = m_MyStatus.GetUInt32Value(checkDataType.ByteCode);
                    if (logField.Attr.Packing == LexiconAttribute.PackingType.NoPacking)
                    {
                        sLine = "N/A";
                    }
                    else if (logField.Attr.Packing == LexiconAttribute.PackingType.UInt16)
                    {
                        // The bits between HighBitPos and LowBitPos are shifted by DisplayOffset,
                        // then multiplied by DisplayScale.
                        sLine = ((Status.GetUInt16Value(packedVal, logField.Attr.HighBitPos, logField.Attr.LowBitPos) - logField.Attr.DisplayOffset) * logField.Attr.DisplayScale).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (logField.Attr.Packing == LexiconAttribute.PackingType.Bit)
                    {
                        sLine = Status.GetBit(packedVal, logField.Attr.HighBitPos).ToString();
                    }
                    else if (logField.Attr.Packing == LexiconAttribute.PackingType.BitField)
                    {
                        BitArray barray = Status.GetBitFieldValue(packedVal, logField.Attr.HighBitPos, logField.Attr.LowBitPos);
                        // Bits are shown as X or -, with two spaces after every fourth bit: six
                        // bits 1,0,1,1,0,1 give "X-XX  -X".
                        for (int i = 0; i < barray.Length; i++)
                        {
                            sLine += barray[i] ? "X" : "-";
                            if (i % 4 == 3) { sLine += "  "; }
                        }
                    }
                }
                else if ((logField.ByteCode & 0xC0) == 0xC0) 
                { }// do nothing for Strings or SlotSpans
                // Entries in the 0xC0 group still add an empty field, so the columns stay in line
                // with the header.
                strLine.Append(sLine + ",");
            }
            m_SB.AppendLine(strLine.ToString().TrimEnd(new char[] { ',' }));
            
            m_Lines++;
            //spit it out to file once every 100 lines
            if (m_Lines == 100)
            {
                Logger.Instance.LogStatusMonitor(m_SB.ToString());
                m_SB = new StringBuilder();
                m_Lines = 0;
            }            
        }

        #region ###########    Message Logging    ############

        /// <summary>
        /// Adds the text for the two status monitor error codes; 202375426 is the one thrown by
        /// both Configure overloads.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.Subsystem;
            LogMsg.LogLevel level = LogMsg.LogLevel.Error;

            LogMsgs.Add(new LogMsg(level, scope, 202375425, "Add status monitor item failed: FQName '{0}' is not a member of the lexicon."));
            LogMsgs.Add(new LogMsg(level, scope, 202375426, "Add status monitor item failed: FQName '{0}' is not a status item."));
        }

        #endregion
    }
}
