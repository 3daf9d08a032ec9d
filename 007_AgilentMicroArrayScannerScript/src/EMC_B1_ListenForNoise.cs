/*
 * Acts as a remote-controlled listener during an EMC test: it waits for a lab controller at a
 * fixed address, then answers INIT, DATA and STOP commands in a loop. Each DATA command triggers
 * one DAQ calibration-buffer acquisition, and per-channel statistics are written to two CSV files.
 * Summary gets one row per test point: the command tokens followed by mean and standard deviation
 * for each channel. Complete gets the raw command and a full statistics line per channel. Setup
 * must run before Run, and the finally block disconnects and closes the report and both files
 * however the loop ends.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class EMC_B1_ListenForNoise
    {
        ScriptEnvironment   Env;
        ScannerMgrClass     ScannerMgr;
        Instrument          Instr;

        DAQClass            DAQ;

        QATestLabInterface  QALab = new QATestLabInterface();
        string              IP = "203.0.113.10";
        static HWTestLibSupport    HTLS;
        string              outputFolder = "";
        /// <summary>
        /// SW1 is the Summary file and SW2 the Complete file; both are created in Run after the
        /// controller connects.
        /// </summary>
        StreamWriter        SW1, SW2;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            DAQ = Instr.DAQ;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
        }

        private void SetTestLimits()
        {
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- EMC Test B1: Listen for Noise.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "EMC", "ListenForNoise", "EMC Listen for Noise");

            SetTestParams();
            SetTestLimits();

            // Blocks until the controller connects, and only then are the output files created.
            QALab.WaitForConnect(IP);
            SW1 = new StreamWriter(outputFolder + "\\Summary-" + Globals.TimeStamp() + ".csv");
            SW2 = new StreamWriter(outputFolder + "\\Complete-" + Globals.TimeStamp() + ".csv");

            List<int> channelIDList = new List<int>();

            channelIDList.Add((int)Lexicon.DataAcquisition.AI.FromRedPMT);
            channelIDList.Add((int)Lexicon.DataAcquisition.AI.FromGreenPMT);

            try
            {
                string command;

                while (true)
                {
                    // If waiting for a command throws, the message is reported and Run returns,
                    // which still runs the finally block.
                    try
                    {
                        command = QALab.WaitForCommand();
                        Env.Report.WriteLine(command);
                    }
                    catch (Exception e)
                    {
                        Env.Report.WriteLine(e.Message);
                        return;
                    }

                    // Commands are matched by prefix; a command that matches none of the three is
                    // only reported, followed by the pause below.
                    if (command.StartsWith("INIT"))
                    {
                        Env.Report.WriteLine("Send Ready");
                        QALab.SendReady();
                    }
                    else if (command.StartsWith("DATA"))
                    {
                        // The command is acknowledged first, and test point completion is sent
                        // only after both files hold this point's data.
                        QALab.AcknowledgeCommand();
                        Env.Report.WriteLine("Performing test");
                        string[] tokens = QALab.ParseDataCommand(command);

                        // A Summary row starts with the tokens plus a comma; OutputData then
                        // appends mean,stddev, for four channels, and WriteLine ends the row. For
                        // example, tokens A and B give A,B,m1,s1,m2,s2,m3,s3,m4,s4, with a
                        // trailing comma.
                        SW1.Write(string.Join(",", tokens) + ",");
                        SW2.WriteLine(command);

                        DoDataTest();

                        SW1.WriteLine();

                        QALab.SendTestPointComplete();
                    }
                    else if (command.StartsWith("STOP"))
                    {
                        // STOP ends Run; the finally block still disconnects and closes the files.
                        return;
                    }
                    
                    // Pauses 500 ms after each handled command.
                    Env.Sleep(500);
                }
            }
            finally
            {
                QALab.Disconnect();
                HTLS.CloseReport();
                SW1.Close();
                SW2.Close();
            }
        }

        private void DoDataTest()
        {
            // Configures a 65536-sample buffer with decimation rate 0, sets the input switch to
            // Acquire, then writes RH, RL, GH and GL in that order, which fixes the Summary column
            // order.
            DAQ.CalibBufferParams.DecimationRate = 0;
            DAQ.CalibBufferParams.BufferSize = 65536;
            DAQ.SetCalibrationBufferParams();

            DAQ.SetInputSwitch((Lexicon.DataAcquisition.DAQ.InputSwitchPositions)Lexicon.DataAcquisition.State_InputSwitch.Acquire);

            DAQADCData dac = new DAQADCData();
			DAQ.AcquireCalibration(dac);

            OutputData("RH", dac.RedHigh);
            OutputData("RL", dac.RedLow);
            OutputData("GH", dac.GreenHigh);
            OutputData("GL", dac.GreenLow);
        }

        /// <summary>
        /// Captures a 1048576-sample buffer with the switch at Monitor. For each listed channel it
        /// writes its name, mean and standard deviation as one line to SW1, then writes one line
        /// with all pairs.
        /// </summary>
        private void DoMonitorTest()
        {
            List<int> channelIDList = new List<int>();

            channelIDList.Add((int)Lexicon.DataAcquisition.AI.RedPMTMonitor);
            channelIDList.Add((int)Lexicon.DataAcquisition.AI.GreenPMTMonitor);
            channelIDList.Add((int)Lexicon.DataAcquisition.AO.Monitor1);
            channelIDList.Add((int)Lexicon.DataAcquisition.AO.Monitor2);
            channelIDList.Add((int)Lexicon.DataAcquisition.AO.RedMotorCurrent);

            DAQ.CalibBufferParams.DecimationRate = 0;
            DAQ.CalibBufferParams.BufferSize = 1048576;
            DAQ.SetCalibrationBufferParams();

            DAQ.SetInputSwitch((Lexicon.DataAcquisition.DAQ.InputSwitchPositions)Lexicon.DataAcquisition.State_InputSwitch.Monitor);

            DAQMonitorData dmd = new DAQMonitorData();
            DAQ.AcquireCalibration(dmd);

            string csvString = "";
            foreach (int id in channelIDList)
            {
                double[] monitorData = dmd.GetMonitorChannel(id);
                double mean = Stats.Mean(monitorData);
                double stddev = Stats.StdDev(monitorData);

                SW1.WriteLine("{0},{1:0.00},{2:0.00}", Lexicon.ScannerLexicon.Instance[id].FQName, mean, stddev);

                csvString += string.Format("{0:0.00},{1:0.00},", mean, stddev);
            }
            
            // Trim removes commas only at the ends, so the trailing comma from the last pair is
            // dropped; two channels with means 1.234 and 5 and deviations 0 give
            // 1.23,0.00,5.00,0.00.
            SW1.WriteLine(csvString.Trim(new char[] { ',' }));
        }

        /// <summary>
        /// SW2 gets the channel name plus eight statistics at two decimals. SW1 gets only the mean
        /// and standard deviation, each followed by a comma, which continues the row begun in Run.
        /// </summary>
        public void OutputData(string channelName, ChannelData CD)
        {
            SW2.WriteLine("{0},{1:0.00},{2:0.00},{3:0.00},{4:0.00},{5:0.00},{6:0.00},{7:0.00},{8:0.00}",
            channelName, CD.Mean, CD.StdDev, CD.BinnedStdDev, CD.Min, CD.Percentile1, CD.Median, CD.Percentile99, CD.Max);

            SW1.Write("{0:0.00},{1:0.00},", CD.Mean, CD.StdDev);
        }
    }
}
