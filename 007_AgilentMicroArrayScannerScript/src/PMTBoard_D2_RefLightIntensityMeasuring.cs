/*
 * Measures PMT output against reference light intensity settings. Run asks the operator how many
 * setpoints and repeats to use and builds a PMTRefLightCalibParamsClass from the answers. It then
 * reads the starting red and green PMT voltages, estimates the run time and asks for confirmation
 * before passing the parameters to the instrument's CalibPMTRefLightIntensitySetPt. While that
 * call runs, OnCalibParamsPropertyChanged copies status text into the report; Run attaches it
 * after building the parameters and removes it in finally. On success, PlotData writes the
 * high-gain means to a CSV and DoPlot feeds gnuplot to draw an EMF; the result is Pass only when a
 * non-negative setpoint was chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using PMTSwitchPositions = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions;

namespace Agilent.MicroArrayScanner.Script
{
  public class PMTBoard_D2_RefLightIntensityMeasuring
  {
    ScriptEnvironment Env;
    ScannerMgrClass ScannerMgr;
    Instrument Instr;
    DAQClass DAQ;

    ScannerLexicon Lex = ScannerLexicon.Instance;
    string outputFolder = "";
    /// <summary>
    /// Starting PMT voltages, read in Run after the PMT switch is turned on; DoPlot prints them in
    /// the x2 label, so they must be set before PlotData runs.
    /// </summary>
    double startPMTVoltGreen;
    double startPMTVoltRed;

    /// <summary>
    /// Built in Run from operator input and filled in by the instrument calibration; the event
    /// handler, PlotData and DoPlot all read it and need Run to have created it first.
    /// </summary>
    PMTRefLightCalibParamsClass calibParams;

    public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
    {
      Env = env;
      ScannerMgr = scannerMgr;
      Instr = ScannerMgr.Instrument;
      DAQ = Instr.DAQ;
    }

    public void OnCalibParamsPropertyChanged(Object sender, PropertyChangedEventArgs data)
    {
      // Only changes to the status text are copied to the report; other property changes raised
      // during calibration are ignored.
      if (data.PropertyName == "CalibStatusInfo")
      {         
        Env.Report.WriteLine(calibParams.CalibStatusInfo);
      }
    }

    /// <summary>
    /// Writes a CSV with yData in column 1 and each xData array in the following columns, then
    /// pipes commands to gnuplot to plot every later column against column 1. Each xData array must
    /// be at least as long as yData, and dataHeader needs one more entry than xData has arrays.
    /// When not interactive, it waits for the EMF and throws if none appears.
    /// </summary>
    void DoPlot(
      List<double[]> xData, double[] yData, string fileName, string xLabel, string yLabel,
      string[] dataHeader, bool interactive, bool showFile)
    {
      string binFile = fileName + ".csv";
      string graphFile = fileName + ".emf";

      //Save the data into a datafile
      using (StreamWriter sw = new StreamWriter(binFile))
      {
        //Write out the header
        foreach (string h in dataHeader) sw.Write(h + ",");
        sw.Write("\r\n");

        for (int i = 0; i < yData.Length; i++)
        {
          //Only one dataset selected for Y axsis
          if (xData == null)
          {
            sw.WriteLine(yData[i]);
          }
          else
          {
            sw.Write(string.Format("{0}", yData[i]));
            //More than one dataset was selected for X axsis
            for (int j = 0; j < xData.Count; j++)
            {
              sw.Write(string.Format(",{0}", xData[j][i]));
            }
          }
          sw.Write("\r\n");
        }
      }

      //Run the plotter
      Process plotter = new Process();
      plotter.StartInfo.FileName = Globals.GnuPlotDir + @"\pgnuplot.exe";
      plotter.StartInfo.UseShellExecute = false;
      // Commands go to gnuplot through redirected standard input, and redirection requires
      // UseShellExecute to be false.
      plotter.StartInfo.RedirectStandardInput = true;
      plotter.StartInfo.Arguments = "-persist";
      plotter.StartInfo.CreateNoWindow = true;
      plotter.Start();

      StreamWriter commandStreamWriter = plotter.StandardInput;
      commandStreamWriter.WriteLine("set xlabel '{0}'", xLabel);
      commandStreamWriter.WriteLine("set ylabel '{0}'", yLabel);
      commandStreamWriter.WriteLine("set title '{0}  [Scanner SN: {1}, {2}]'", 
        Path.GetFileNameWithoutExtension(binFile), ScannerMgr.Instrument.SerialNumber, DateTime.Now.ToString("yy-MM-dd HH:mm:ss.ff"));
      commandStreamWriter.WriteLine("set x2label '[PMT Voltages: Red = {0:F2}, Greend = {1:F2}]'", startPMTVoltRed, startPMTVoltGreen);

      string keyStr = "N/A";
      // A negative SelectedIntensitySetPt means no setpoint was chosen, so the key shows N/A.
      if (calibParams.SelectedIntensitySetPt >= 0)
      {
        string ratioStr = "N/A";
        if (calibParams.HiLoPMTOutputRatio != 0)
        {
          ratioStr = string.Format("{0:F2}", calibParams.HiLoPMTOutputRatio);
          // A red/green ratio outside 0.25 to 4 is flagged; for example 5.00 is shown as "5.00
          // WARNING!".
          if (calibParams.HiLoPMTOutputRatio < 0.25 || calibParams.HiLoPMTOutputRatio > 4) ratioStr += "  WARNING!";
        }
        // The setpoint fraction is scaled to 16-bit counts: 0.50 × 0xFFFF = 32767.5, cast to
        // 32767.
        keyStr = string.Format("{0:F2} [Counts = {1}], R/G = {2}", calibParams.SelectedIntensitySetPt, (int)(calibParams.SelectedIntensitySetPt * 0xFFFF), ratioStr);
      }
      commandStreamWriter.WriteLine("set key bottom title 'Selected ontrol setting = {0}'", keyStr);
      commandStreamWriter.WriteLine("set datafile separator ','", xLabel);

      // When not interactive, output goes to an 800×600 EMF file instead of a window.
      if (!interactive) commandStreamWriter.WriteLine("set terminal emf size 800,600");
      if (!interactive) commandStreamWriter.WriteLine("set output '{0}'", graphFile);

      if (xData == null)
      {
        commandStreamWriter.WriteLine("plot with lines", binFile);
      }
      else
      {
        // The x range runs from the first to the last value in yData, which is column 1 of the
        // file.
        commandStreamWriter.WriteLine("set xrange[{0}:{1}]", yData[0], yData[yData.Length - 1]);
        string plotCmd = string.Format("plot");
        for (int idx = 0; idx < xData.Count; idx++)
        {
          string drawStr;
          // The series colour comes from the header: a name containing "red" in any case draws red
          // with point type 7, and anything else draws green with type 5.
          if (dataHeader[idx + 1].ToLower().Contains("red"))
          {
            drawStr = "lt rgb \"red\" pt 7";
          }
          else
          {
            drawStr = "lt rgb \"green\" pt 5";
          }

          // Column idx + 2 is used because column 1 holds yData; for example, the first xData
          // array is column 2.
          plotCmd += string.Format(" '{0}' using 1:{1} title '{2}' with linespoints {3}",
            binFile, idx + 2, dataHeader[idx + 1], drawStr);
          if (idx < xData.Count - 1) plotCmd += ",";
        }
        commandStreamWriter.WriteLine(plotCmd);
      }
      // "set output" with no file closes the EMF, and "exit" ends gnuplot so the file is finished
      // before the wait below.
      if (!interactive) commandStreamWriter.WriteLine("set output");
      if (!interactive) commandStreamWriter.WriteLine("exit");
      plotter.StandardInput.Close();
      commandStreamWriter.Close();

      // Display the plot
      if (!interactive)
      {
        #region wait for data file to be created
        int maxTry = 200;

        //Wait until the background data collection is done
        //and the plot is being created
        for (int i = 0; i < maxTry; i++)
        {
          System.Threading.Thread.Sleep(100);
          if (File.Exists(graphFile)) break;
        }

        if (!File.Exists(graphFile))
        {
          throw new ApplicationException("Unknown error while creating plot, no graphics file created");
        }
        #endregion

        if (showFile)
        {
          // Opens the EMF with the program the shell associates with that file type.
          System.Diagnostics.Process.Start(graphFile);
        }
      }
    }

    /// <summary>
    /// Plots the mean high-gain red and green counts against each tested intensity level; both mean
    /// lists must be at least as long as RefLightIntensityLevels. Output is a non-interactive EMF
    /// in the run folder, which is then opened.
    /// </summary>
    void PlotData()
    {
      List<double[]> allData = new List<double[]>();

      allData.Add(calibParams.MeanRedHighStepAve.ToArray());
      allData.Add(calibParams.MeanGrnHighStepAve.ToArray());

      string[] header = new string[] { "Ref Light Intensity", "Hi Gain Red", "Hi Gain Green" };
      DoPlot(allData, calibParams.RefLightIntensityLevels.ToArray(), outputFolder + @"\RefLight_PMTOutput_Data_Plot",
        "Ref Light Intensity Control Setting", "PMT Output Hi Gain Counts", header, false, true);
    }

    public void Run()
    {
      Env.Report.WriteLine("-");
      Env.Report.WriteLine(@"- PMT Board Test: Reference Light output measurement.");
      Env.Report.WriteLine("-");

      // outputFolder starts empty, so the first Run builds a timestamped folder under the test
      // output directory; a later Run on the same instance reuses it.
      if (outputFolder == "")
      {
        outputFolder = string.Format(@"{0}PMTOutput_RefLightIntensity_Measuring_{1}", Globals.TestOutputDir + "\\", Globals.TimeStamp());
      }

      if (!Directory.Exists(outputFolder))
      {
        try
        {
          Directory.CreateDirectory(outputFolder);
        }
        catch
        {
          // If the folder can't be created, output falls back to the test output directory itself.
          outputFolder = Globals.TestOutputDir + "\\";
        }
      }

      try
      {
        Env.Report.WriteLine("Running PMT reference light output measurement test...");
        
        #region prepare test params
        string numCorrectSetPtsStr = Env.Input.ShowDialog("Enter the number of Ref Light intensity control setting points to measure (10 ~ 50):");

        string numMeasuringRepeatsSet = Env.Input.ShowDialog("Enter the number of repeated PMT data measurements for each setting points (1 ~ 30):");
        // int.Parse throws FormatException on text that isn't a number, and the catch below turns
        // that into Fail.
        calibParams = new PMTRefLightCalibParamsClass(int.Parse(numMeasuringRepeatsSet), int.Parse(numCorrectSetPtsStr), outputFolder);

        // Subscribed before calibration so status updates reach the report while it runs; finally
        // removes it.
        calibParams.PropertyChanged += new PropertyChangedEventHandler(OnCalibParamsPropertyChanged); 

        Env.Report.WriteLine(string.Format("Number of Ref Light intensity control setting points to measure: {0}", calibParams.RefLightIntensityLevels.Count));
        Env.Report.WriteLine(string.Format("Number of repeated PMT data measurements for each setting points: {0}", calibParams.NumMeasuringRepeats));

        SubSysLib.DAQADCData dataBlockSet = new DAQADCData();
        #endregion

        #region Save current gain settings of the two channels
        // With no instrument connection, Run returns without setting ScriptResult, and finally
        // still removes the handler.
        if (!ScannerMgr.Instrument.IsConnected) return;

        // PMTSwitchOn is selected before the current channel voltages are read.
        if (ScannerMgr.Instrument.DAQ.EnablePMT != (int)PMTSwitchPositions.PMTSwitchOn) ScannerMgr.Instrument.DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOn);

        // The channels are cast to AnalogChannelClass to read the voltage; a channel of another
        // type throws InvalidCastException.
        startPMTVoltGreen = ((AnalogChannelClass)ScannerMgr.Instrument.GreenChannel).PMTVoltage;
        startPMTVoltRed = ((AnalogChannelClass)ScannerMgr.Instrument.RedChannel).PMTVoltage;
        #endregion

        #region confirm with user
        // Estimated duration is 6 s plus, for each level after the first, 3.2 s for the first
        // repeat and 1.2 s for each further one. For example, 20 levels and 5 repeats give 6 +
        // (3.2 + 4.8) × 19 = 158 s, shown as 2 minutes and 38 seconds.
        int timeSec = (int)(6.0 /*time for setting red and green PMT voltages*/ +
          (3.2 + 1.2 * (calibParams.NumMeasuringRepeats - 1)) *
            (calibParams.RefLightIntensityLevels.Count - 1));

        int min = timeSec / 60;
        int sec = timeSec % 60;
        string minStr = "";
        string secStr = "";
        if (min > 0) minStr = string.Format("{0}", min == 1 ? "1 minute" : string.Format("{0} minutes", min));
        // A seconds value of 0 or 1 is left out of the message.
        if (sec > 1) secStr = string.Format("{0} secends", sec);
        // " and " is inserted only when both the minutes and the seconds parts are present.
        string msgTimeStr = string.Format("{0}{1}{2}", minStr, (secStr != string.Empty && minStr != string.Empty) ? " and " : "", secStr);

        string msg = "The testing will be stared at the following settings:\r\n";
        msg += string.Format("\r\n   Num PMT output data measuring repeats: {0}", calibParams.NumMeasuringRepeats);
        msg += string.Format("\r\n   Num Ref Light intensity levels to test: {0}", calibParams.RefLightIntensityLevels.Count - 1);
        // Voltages under 100 V add a warning to the prompt but do not stop the test.
        msg += string.Format("\r\n   Current actual Red PMT voltage: {0:F2} Volt {1}",
          startPMTVoltRed, (startPMTVoltRed < 100) ? "!!!WARNING!!!" : "");
        msg += string.Format("\r\n   Current actual Green PMT voltage: {0:F2} Volt {1}",
          startPMTVoltGreen, (startPMTVoltGreen < 100) ? "!!!WARNING!!!" : "");
        msg += string.Format("\r\n\r\n   The test will take about {0}", msgTimeStr);
        msg += string.Format("\r\n\r\nAre you sure you want to continue?");

        // Declining returns with the test recorded as aborted.
        if (!Env.InputYn.ShowYnDialog(msg, true)) { Env.ScriptResult = "Aborted"; return; }
        #endregion

        #region measuring PMT Red and Green output
        List<int> refLightVolts = new List<int>();
        // Env.StopEvent lets the operator cancel. A stopped run returns recorded as aborted, and any
        // other non-success code is thrown as a ScannerException.
        ActivityResult.ResultCodes res = ScannerMgr.Instrument.CalibPMTRefLightIntensitySetPt(refLightVolts, calibParams, Env.StopEvent);
        if (res == ActivityResult.ResultCodes.Success)
        {
          PlotData();
          // Success alone is not a pass; the calibration must also have chosen a non-negative
          // setpoint.
          if (calibParams.SelectedIntensitySetPt >= 0)
          {
            Env.ScriptResult = "Pass";
            // The knee-point index selects the same position in the level list and in both mean
            // lists.
            Env.Report.WriteLine(string.Format("Ref Light intensity control setting knee point: {0:F2}", calibParams.RefLightIntensityLevels[calibParams.SelectedkneePointIdx]));
            Env.Report.WriteLine(string.Format("PMT Hi Gain output counts at knee point: Red  = {0}, Green = {1}", 
              (int)calibParams.MeanRedHighStepAve[calibParams.SelectedkneePointIdx],
              (int)calibParams.MeanGrnHighStepAve[calibParams.SelectedkneePointIdx]));
            Env.Report.WriteLine(string.Format("Ref Light intensity control setting should be selected at: {0:F2} [Ref Light intensity counts = {1}]",
              calibParams.SelectedIntensitySetPt, calibParams.SelectedIntensitySetPt * 0xFFFF));
          }
          else Env.ScriptResult = "Fail";
        }
        else if (res == ActivityResult.ResultCodes.UserAbort) { Env.ScriptResult = "Aborted"; return; }
        else throw new ScannerException("Calibrate PMT RefLight Intensity SetPt Failure: " + res.ToString());
        #endregion
      }
      catch (Exception err)
      {
        // Any exception, including parse errors and the ScannerException above, is logged, marked
        // Fail and rethrown.
        Env.ScriptResult = "Fail";
        string outStr = string.Format("Exception Occurred: {0}", err.Message);
        Env.Report.WriteLine(outStr);
        throw;
      }
      finally
      {
        // calibParams is null if parsing failed before it was built. Removing a newly built
        // delegate works because delegates compare equal by target and method.
        if (calibParams != null)
          calibParams.PropertyChanged -= new PropertyChangedEventHandler(OnCalibParamsPropertyChanged); 
      }
    }
  }
}
