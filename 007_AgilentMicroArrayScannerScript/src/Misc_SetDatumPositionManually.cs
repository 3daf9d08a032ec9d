/*
 * Lets an operator view and replace the scanner's datum X and Y positions. Setup stores the
 * instrument references and builds the report helper. Run, if the instrument is connected, reports
 * the current datum, prompts for two new values in millimetres, checks them against fixed ranges,
 * asks for confirmation, then writes them into the instrument configuration and saves it. Every
 * outcome is written three times: to the console report, the report file and the summary. The
 * script result is Pass only when the update is confirmed and saved.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using System;
    using System.Resources;
    using Agilent.MicroArrayScanner.Script;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;
    using System.Windows.Forms;




    /// <summary>
    /// This class will be used to set the Datum Position manually
    /// </summary>
    public class Misc_SetDatumPositionManually
    {
		ScriptEnvironment Env = null;
		Instrument Instr = null;
		Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass ScannerMgr = null;    
		Agilent.MicroArrayScanner.SubSysLib.ScanCollatorClass SC;
		Agilent.MicroArrayScanner.SystemLib.CODatumParamsClass DatumParams;
		Agilent.MicroArrayScanner.SystemLib.CODatumResultClass DatumResults;
		
        Agilent.MicroArrayScanner.UtilLib.HWTestLibSupport HTLS;


		public void Setup(ScriptEnvironment env, Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
		{			
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = scannerMgr.Instrument;
			SC = Instr.ScanCollator;			
			DatumParams = Instr.COP.CODatumParams;
			DatumResults = Instr.COP.CODatumResult;
			
            // Starts as Fail; Run sets Fail again and only the confirmed-update branch changes it
            // to Pass.
            Env.ScriptResult = "Fail";
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
   		}
		
        // Our run function.  Called from Agilent.MicroArrayScanner.HwTest...
        public void Run()
        {
            try
            {
                Env.ScriptResult = "Fail";

                // Passed by reference so SetupReport can supply the folder it uses.
                string outputFolder = null;

                HTLS.SetupReport(ref outputFolder, "Misc", "SetDatumPositionManually", "Datum Position Details");

                if (ScannerMgr.Instrument.IsConnected == true)
                {
                    Env.Report.WriteLine("Current Datum values:");
                    // Transform.ScannerDatumX and ScannerDatumY are static and are multiplied by
                    // 1000 for display, so they hold the millimetre figure divided by 1000.
                    Env.Report.WriteLine(string.Format("Datum_X={0} mm", Transform.ScannerDatumX * 1000));
                    Env.Report.WriteLine(string.Format("Datum_Y={0} mm", Transform.ScannerDatumY * 1000));

                    HTLS.WriteReportResult("Current Datum values:");
                    HTLS.WriteReportResult(string.Format("Datum_X={0} mm", Transform.ScannerDatumX * 1000));
                    HTLS.WriteReportResult(string.Format("Datum_Y={0} mm", Transform.ScannerDatumY * 1000));

                    HTLS.WriteSummaryResult("Current Datum values:");
                    HTLS.WriteSummaryResult(string.Format("Datum_X={0} mm", Transform.ScannerDatumX * 1000));
                    HTLS.WriteSummaryResult(string.Format("Datum_Y={0} mm", Transform.ScannerDatumY * 1000));

                    Transform XForm = new Transform();
                    double datumX = 0;
                    double datumY = 0;
                    // Both prompts are shown before either is parsed, so the operator always
                    // enters Y even when X will fail.
                    string tempX = Env.Input.ShowDialog("Datum_X(mm):");
                    string tempY = Env.Input.ShowDialog("Datum_Y(mm):");
                    try
                    {
                        // Input in millimetres is divided by 1000 to match the stored unit:
                        // "23.98" becomes 0.02398. double.Parse uses the current culture, so the
                        // decimal separator follows the machine settings.
                        datumX = double.Parse(tempX) / 1000;
                        datumY = double.Parse(tempY) / 1000;
                    }
                    catch (Exception ex)
                    {
                        // A value that will not parse sets both to zero, which sends the run to
                        // the "can not be Zero" branch rather than a range error.
                        Env.Report.WriteLine(ex.Message);
                        datumX = datumY = 0;
                    }

                    // Both must be nonzero; a single zero rejects the pair. The checks then run Y
                    // before X, so when both are out of range only the Y message is reported.
                    if (datumX != 0 && datumY != 0)
                    {
                        // Y must lie between 5.964 and 15.964 mm inclusive; an input of 10 gives
                        // 0.010 and passes.
                        if (datumY >= 0.005964 && datumY <= 0.015964)
                        {
                            // X must lie between 18.980 and 28.980 mm inclusive; an input of 30
                            // gives 0.030 and is rejected.
                            if (datumX >= 0.018980 && datumX <= 0.028980)
                            {
                                // The dialog blocks until the operator picks; only Yes applies the
                                // values, while No falls to the cancel message with the result
                                // left at Fail.
                                if (MessageBox.Show(string.Format("Current Datum values:\n\r  Datum_X:{0} mm\n\r  Datum_Y:{1}mm \n\r \n\rNew Datum Values:\n\r  Datum_X:{2} mm\n\r  Datum_Y:{3}mm \n\rTo update the values select 'Yes'",
                                    Transform.ScannerDatumX * 1000,
                                    Transform.ScannerDatumY * 1000,
                                    datumX * 1000,
                                    datumY * 1000),
                                    "Datum Values",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Asterisk) == DialogResult.Yes)
                                      
                                {
                                    // The new datum is set on Transform, copied into the
                                    // instrument configuration object, and only then saved; saving
                                    // before UpdateConfigParams would store the configuration
                                    // without the new datum.
                                    XForm.SetDatum(datumX, datumY);

                                    XForm.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);

                                    ScannerMgr.ConfigMgr.SaveInstrumentConfig();

                                    // The static values are read again so the report shows what
                                    // Transform holds after SetDatum.
                                    Env.Report.WriteLine("Updated Datum values:");
                                    Env.Report.WriteLine(string.Format("Datum_X={0} mm", Transform.ScannerDatumX * 1000));
                                    Env.Report.WriteLine(string.Format("Datum_Y={0} mm", Transform.ScannerDatumY * 1000));
                                    Env.Report.WriteLine("Datum values updated successfully.");

                                    HTLS.WriteReportResult("Updated Datum values:");
                                    HTLS.WriteReportResult(string.Format("Datum_X={0} mm", Transform.ScannerDatumX * 1000));
                                    HTLS.WriteReportResult(string.Format("Datum_Y={0} mm", Transform.ScannerDatumY * 1000));
                                    HTLS.WriteReportResult("Datum values updated successfully.");

                                    HTLS.WriteSummaryResult("Updated Datum values:");
                                    HTLS.WriteSummaryResult(string.Format("Datum_X={0} mm", Transform.ScannerDatumX * 1000));
                                    HTLS.WriteSummaryResult(string.Format("Datum_Y={0} mm", Transform.ScannerDatumY * 1000));
                                    HTLS.WriteSummaryResult("Datum values updated successfully.");

                                    Env.ScriptResult = "Pass";
                                }
                                else
                                {

                                    Env.Report.WriteLine(string.Format("Failed to set datum position. User canceled the operation."));
                                    HTLS.WriteReportResult(string.Format("Failed to set datum position. User canceled the operation."));
                                    HTLS.WriteSummaryResult(string.Format("Failed to set datum position. User canceled the operation."));

                                }
                            }
                            else
                            {
                                Env.Report.WriteLine(string.Format("Failed to set datum position. Invalid Datum_X value. Valid value Range {0} - {1} .", 0.018980, 0.028980));
                                HTLS.WriteReportResult(string.Format("Failed to set datum position. Invalid Datum_X value. Valid value Range {0} - {1} .", 0.018980, 0.028980));
                                HTLS.WriteSummaryResult(string.Format("Failed to set datum position. Invalid Datum_X value. Valid value Range {0} - {1} .", 0.018980, 0.028980));
                            }
                        }
                        else
                        {
                                Env.Report.WriteLine(string.Format("Failed to set datum position. Invalid Datum_Y value. Valid value Range {0} - {1} .", 0.005964, 0.015964));
                                HTLS.WriteReportResult(string.Format("Failed to set datum position. Invalid Datum_Y value. Valid value Range {0} - {1} .", 0.005964, 0.015964));
                                HTLS.WriteSummaryResult(string.Format("Failed to set datum position. Invalid Datum_Y value. Valid value Range {0} - {1} .", 0.005964, 0.015964));
                        }
                    }
                    else
                    {
                            Env.Report.WriteLine(string.Format("Failed to set datum position. Values can not be Zero."));
                            HTLS.WriteReportResult(string.Format("Failed to set datum position. Values can not be Zero."));
                            HTLS.WriteSummaryResult(string.Format("Failed to set datum position. Values can not be Zero."));
                    }
                }
                else
                {
                        // Without a connection nothing is prompted or changed and the result stays
                        // Fail.
                        Env.Report.WriteLine(string.Format("Failed to set datum position. Application is not connected to Instrument. Can not update datum values."));
                        HTLS.WriteReportResult(string.Format("Failed to set datum position. Application is not connected to Instrument. Can not update datum values."));
                        HTLS.WriteSummaryResult(string.Format("Failed to set datum position. Application is not connected to Instrument. Can not update datum values."));
                }

           }
           catch (Exception ex)
           {
               // Any other exception marks the script Fail and flags the helper before rethrowing;
               // the finally block closes the report on every path, including the branches that
               // only log a message.
               string s = String.Format("Exception Occurred: {0}", ex.Message);
               Env.Report.WriteLine(s);
               Env.ScriptResult = "Fail";
               HTLS.ExceptionOccurred = true;
               throw;
           } 
           finally
           {
               HTLS.CloseReport();
           }
        }        

  

    }
}
