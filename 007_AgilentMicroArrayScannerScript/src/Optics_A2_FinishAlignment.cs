/*
 * Moves the alignment viewer's results from Output.txt into this test's report. The file has two
 * parts. Lines before the first line starting with "#" are results, each written to both report
 * and summary. The lines after it are image file paths, each moved into the report folder and
 * linked. SetupReport must run first because it fills outputFolder, and the finally block closes
 * the report whether reading succeeds or throws.
 */
using System;
using System.IO;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class Optics_A2_FinishAlignment
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        HWTestLibSupport HTLS;

        string outputFolder = "";

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {

            this.Env = env;
            this.ScannerMgr = scannerMgr;
            this.Instr = ScannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Optics Test A2: Finish Alignment.");
            Env.Report.WriteLine("-");

            // outputFolder is filled through the ref argument here; the image moves below depend
            // on it.
            HTLS.SetupReport(ref outputFolder, "Optics", "Alignment", "Optics Alignment");
            HTLS.OpenSummaryCommentBlock();

            try
            {
                Env.Report.WriteLine("Recording optical alignment...");
                HTLS.ReportSectionHeader("Optics Alignment");
                string alignPath = Globals.CommonApplicationDataDir + "\\" + @"Alignment\";
                using (StreamReader sr = new StreamReader(alignPath + "Output.txt"))
                {
                    //get result
                    while (sr.Peek() != -1)
                    {
                        string line = sr.ReadLine();
                        // The "#" line itself is discarded and only marks where image paths begin;
                        // a file with no such line is read entirely as results, and no images are
                        // moved.
                        if (line.StartsWith("#"))
                        {
                            //get file paths
                            break;
                        }
                        else
                        {
                            HTLS.WriteReportResult(line);
                            HTLS.WriteSummaryResult(line);
                        }
                    }
                    HTLS.WriteLine(" ");

                    //copy images to destination
                    while (sr.Peek() != -1)
                    {
                        string ImageFilePath = sr.ReadLine();
                        // Moving rather than copying removes the image from the Alignment folder;
                        // File.Move throws if a file of that name already exists in outputFolder.
                        File.Move(ImageFilePath, outputFolder + @"\" + Path.GetFileName(ImageFilePath));
                        HTLS.InsertExplicitLink(Path.GetFileName(ImageFilePath), Path.GetFileNameWithoutExtension(ImageFilePath));
                    }
                }

                // This is reached only when reading and moving succeeded; on an exception the
                // comment block stays open and the delete below is skipped, so Output.txt remains
                // after a failed run.
                HTLS.CloseSummaryCommentBlock();

                //cleanup for the next pass
                File.Delete(alignPath + "Output.txt");
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string cmdStatus = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(cmdStatus);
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
