using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.LogLib
{
    /// <summary>
    /// Class for needed methods to produce additional
    /// conditional messages
    /// </summary>
    public class ScanLogMsgEntry
    {
        /// <summary>
        /// Create the Scan Start SW log message
        /// </summary>
        /// <param name="SWVersion">
        /// String contain current scan control version
        /// </param>
        public void CreateStartSW(string SWVersion)
        {
            //log the scan control sw version
            Logger.Instance.Log((int)LogMsgIdentity.CreateStartSWId, SWVersion);
        }

        /// <summary>
        /// Create the Scan Connect log message
        /// </summary>
        /// <param name="InstrumentSN">
        /// String contain Instrument Serial Number
        /// </param>
        public void CreateConnectMsg(string InstrumentSN)
        {
            // The serial number fills placeholder {0} of the message registered in BuildLogMsgs.
            Logger.Instance.Log((int)LogMsgIdentity.CreateConnectMsgId, InstrumentSN);
        }

        /// <summary>
        /// Create the StartScan log message
        /// </summary>
        /// <param name="slotInfo">
        /// The slot information associated with this scan.
        /// </param>
        public void CreateStartScanMsg(SlotClass slotInfo)
        {
            //log the scan info
            Logger.Instance.Log((int)LogMsgIdentity.CreateStartScanMsgId, 
                slotInfo.ScanProtocol.Name, slotInfo.ImageFileName);
        }

        /// <summary>
        /// Create the EndScan log message
        /// </summary>
        /// <param name="slotInfo">
        /// The slot information associated with this scan,
        /// may not be needed but later added for possible  future use.
        /// </param>
        public void CreateEndScanMsg(SlotClass slotInfo)
        {

        }

        /// <summary>
        /// Creates the Scan Log Messages.  This method is called by reflection.
        /// by the Logger when a new Scan Control Session is created.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        static public void BuildLogMsgs()
        {
            // All scan-session messages share the Utilities scope and Info level, and render to
            // the scan log.
            LogMsg.LogScope scope = LogMsg.LogScope.Utilities;
            int logLevel = (int)LogMsg.LogLevel.Info;

            // Each message's Id must be unique and must match the Id that the Create methods pass
            // to Logger.Log.
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)logLevel, scope, (int)LogMsgIdentity.CreateStartSWId, 
                "Started ScanControl Version {0}.", LogMsg.LogRendering.ScanLog));

            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)logLevel, scope, (int)LogMsgIdentity.CreateConnectMsgId,
                "Connected to instrument {0}", LogMsg.LogRendering.ScanLog));

            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)logLevel, scope, (int)LogMsgIdentity.CreateStartScanMsgId,
                "Starting scan: Scan Protocol {0}; Output File {1}.", LogMsg.LogRendering.ScanLog));
        }
    }
}
