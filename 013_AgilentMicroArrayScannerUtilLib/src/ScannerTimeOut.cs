/*
 * Holds the scanner's time-out settings in one shared instance. Instance creates that object
 * lazily under a lock, and Configure fills every property from a Config object, reading each one
 * by its lexicon key. Until Configure runs, every value is 0. Most properties can be set only by
 * Configure. The laser, trace completion and door prompt values also have public setters, so other
 * code can change them afterwards.
 */
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib
{
      /// <summary>
      /// 
      /// Structure of Time Outs:
      ///      ScannerTimeOut
      ///          
      ///          Status:
      ///             StatusPeriod
      ///         
      ///          Connection: 
      ///              Initialize
      ///              Connect
      ///              Disconnect
      ///              Transmit
      ///              
      ///          CommandAck
      ///          
      ///          Data:
      ///              Cal
      ///              Line
      ///              Trace
      ///              Dump
      ///          
      ///          Hardware:
      ///              WatchDog
      ///              PMTStableVoltage
      ///              
      ///              FS:
      ///                  Home
      ///                  Move
      ///                  FF
      ///                  
      ///              SS:
      ///                  Home
      ///                  Move
      ///                  
      ///              AF:
      ///                  Home
      ///                  Move
      ///                  FFFSysID
      ///                  
      ///              Cassette:
      ///                  Home
      ///                  Move
      ///                  
      ///              Door:
      ///                  Home
      ///                  Move
      ///                  
      ///              Loader:
      ///                  Home
      ///                  Move
      /// 
      /// </summary>
      public class ScannerTimeOut
      {
            /// <summary>
            /// Every read takes the lock, so two threads asking at the same moment still get the
            /// same object; the first caller creates it.
            /// </summary>
            public static ScannerTimeOut Instance
            {
                  get
                  {
                        lock (m_InstanceLock)
                        {
                              if (m_Instance == null)
                              {
                                    m_Instance = new ScannerTimeOut();
                                    return m_Instance;
                              }
                              return m_Instance;
                        }
                  }
            }
            /// <summary>
            /// Private, so the only instance is the one handed out by Instance.
            /// </summary>
            private ScannerTimeOut()
            {
            }

            // Time Out settings
            public double StatusPeriod { get; private set; }

            /// <summary>
            /// Like the other values with private setters, these change only when Configure runs.
            /// </summary>
            public double Connection { get; private set; }
            public double CommandAck { get; private set; }

            /// <summary>
            /// Each of the four data transfer kinds has its own time-out and its own key in
            /// Configure.
            /// </summary>
            public double CalData { get; private set; }
            public double LineData { get; private set; }
            public double TraceData { get; private set; }
            public double DumpData { get; private set; }
            
            public double WatchDogTimeOut { get; private set; }
            public double PMTStableVoltageTimeOut { get; private set; }

            public double FSHome { get; private set; }
            public double FSMove { get; private set; }
            public double FSFF { get; private set; }
            
            public double SSHome { get; private set; }
            public double SSMove { get; private set; }
            
            public double AFHome { get; private set; }
            public double AFMove { get; private set; }
            public double AFFFSysID { get; private set; }
            
            public double CassetteHome { get; private set; }
            public double CassetteMove { get; private set; }
            /// <summary>
            /// Read from its own key, separate from the cassette home and move values.
            /// </summary>
            public double ScanBarcodes { get; private set; }

            public double DoorHome { get; private set; }
            public double DoorMove { get; private set; }

            public double LoaderHome { get; private set; }
            public double LoaderMove { get; private set; }

            /// <summary>
            /// These five values have public setters, so they can be changed after Configure. A
            /// later Configure call overwrites any such change.
            /// </summary>
            public double LaserTECTempOK { get; set; }
            public double LaserWarmup { get; set; }

            public double TraceCompletion { get; set; }

            public double AutoCloseDoorPrompt { get; set; }
            public double AutoCloseDoorAfterPrompt { get; set; }

            /// <summary>
            /// Reads each value with GetDouble under its own lexicon key. No value depends on
            /// another, so the order of the reads does not matter. Calling it again replaces every
            /// value.
            /// </summary>
            public void Configure(Config cfg)
            {
                  StatusPeriod = cfg.GetDouble(ScannerTimeOutLexicon.e_StatusPeriod);

                  Connection = cfg.GetDouble(ScannerTimeOutLexicon.e_ConnectionTimeOut);
                  CommandAck = cfg.GetDouble(ScannerTimeOutLexicon.e_CommandAckTimeOut);

                  CalData = cfg.GetDouble(ScannerTimeOutLexicon.e_CalDataTimeOut);
                  LineData = cfg.GetDouble(ScannerTimeOutLexicon.e_LineDataTimeOut);
                  TraceData = cfg.GetDouble(ScannerTimeOutLexicon.e_TraceDataTimeOut);
                  DumpData = cfg.GetDouble(ScannerTimeOutLexicon.e_DumpDataTimeOut);
                  
                  WatchDogTimeOut = cfg.GetDouble(ScannerTimeOutLexicon.e_WatchDogTimeOut);
                  PMTStableVoltageTimeOut = cfg.GetDouble(ScannerTimeOutLexicon.e_PMTStableVoltageTimeOut);

                  FSHome = cfg.GetDouble(ScannerTimeOutLexicon.e_FSHomeTimeOut);
                  FSMove = cfg.GetDouble(ScannerTimeOutLexicon.e_FSMoveTimeOut);
                  FSFF = cfg.GetDouble(ScannerTimeOutLexicon.e_FSFFTimeOut);

                  SSHome = cfg.GetDouble(ScannerTimeOutLexicon.e_SSHomeTimeOut);
                  SSMove = cfg.GetDouble(ScannerTimeOutLexicon.e_SSMoveTimeOut);

                  AFHome = cfg.GetDouble(ScannerTimeOutLexicon.e_AFHomeTimeOut);
                  AFMove = cfg.GetDouble(ScannerTimeOutLexicon.e_AFMoveTimeOut);
                  AFFFSysID = cfg.GetDouble(ScannerTimeOutLexicon.e_AFFFSysIDTimeOut);

                  CassetteHome = cfg.GetDouble(ScannerTimeOutLexicon.e_CassetteHomeTimeOut);
                  CassetteMove = cfg.GetDouble(ScannerTimeOutLexicon.e_CassetteMoveTimeOut);
                  ScanBarcodes = cfg.GetDouble(ScannerTimeOutLexicon.e_ScanBarcodesTimeOut);

                  LoaderHome = cfg.GetDouble(ScannerTimeOutLexicon.e_LoaderHomeTimeOut);
                  LoaderMove = cfg.GetDouble(ScannerTimeOutLexicon.e_LoaderMoveTimeOut);                 
                  
                  DoorHome = cfg.GetDouble(ScannerTimeOutLexicon.e_DoorHomeTimeOut);
                  DoorMove = cfg.GetDouble(ScannerTimeOutLexicon.e_DoorMoveTimeOut);

                  LaserTECTempOK = cfg.GetDouble(ScannerTimeOutLexicon.e_LaserTECTempOK);
                  LaserWarmup = cfg.GetDouble(ScannerTimeOutLexicon.e_LaserWarmup);

                  TraceCompletion = cfg.GetDouble(ScannerTimeOutLexicon.e_TraceCompletion);

                  AutoCloseDoorPrompt = cfg.GetDouble(ScannerTimeOutLexicon.e_AutoCloseDoorPrompt);
                  AutoCloseDoorAfterPrompt = cfg.GetDouble(ScannerTimeOutLexicon.e_AutoCloseDoorAfterPrompt);
            }

            /// <summary>
            /// Created on first access to Instance and never replaced afterwards.
            /// </summary>
            private static ScannerTimeOut m_Instance = null;
            /// <summary>
            /// Guards the creation in Instance. It is readonly, so the lock object itself cannot be
            /// swapped.
            /// </summary>
            private static readonly object m_InstanceLock = new object();
      }
}
