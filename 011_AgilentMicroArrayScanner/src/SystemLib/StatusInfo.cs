/*
 * Builds a three-level status tree of class, subsystem and parameter. The tree comes from the
 * lexicon's status byte codes, followed by a fixed set of host-side parameters. A map from byte
 * code to parameter item is filled at the same time. UpdateStatusValue writes incoming values
 * through that map into the same objects the tree holds. All structure is built in the
 * constructor; after that, only parameter values change through this class, and the string indexer
 * finds a class by name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public class StatusColl : ObservableCollection<StatusClassItem>
    {
        /// <summary>
        /// Maps each status byte code to the parameter item it updates. The dictionary indexer is
        /// used for every insert, so a host code equal to a lexicon code replaces the lexicon
        /// mapping instead of throwing.
        /// </summary>
        public Dictionary<int, StatusParameterItem> m_statusParamsForUpd = new Dictionary<int, StatusParameterItem>();
        public StatusColl()
        {
            // Grouping depends on the order of these codes. A new class item starts whenever
            // ClassName differs from the previous entry's. For example, classes A, A, B, A produce
            // three class items: A, B and a second A.
            List<int> codes = ScannerLexicon.Instance.ByteCodes(ScannerLexicon.LexiconEntryGroup.Status);
            string lastClassName = "";
            StatusClassItem item = null;
            StatusSubsysItem subItem = null;
            StatusParameterItem param = null;
            foreach (int code in codes)
            {
                LexiconEntry entry = ScannerLexicon.Instance[code];
                // A new class always opens a fresh subsystem, even when the subsystem name matches
                // the previous entry's.
                if(entry.ClassName != lastClassName)
                {
                    lastClassName = entry.ClassName;
                    item = new StatusClassItem(entry.ClassName);
                    subItem = new StatusSubsysItem(entry.SubSystemName);
                    param = new StatusParameterItem(entry.ParamName, "n/a");
                    subItem.ParamItems.Add(param);
                    item.SubsysItems.Add(subItem);
                    Add(item);
                    m_statusParamsForUpd[code] = param;
                }
                else
                {
                    // The subsystem is compared only with the last one opened in the current
                    // class. Repeated but non-adjacent subsystem names therefore produce separate
                    // subsystem items.
                    if(entry.SubSystemName != subItem.SubsysName)
                    {
                        subItem = new StatusSubsysItem(entry.SubSystemName);
                        param = new StatusParameterItem(entry.ParamName, "n/a");
                        subItem.ParamItems.Add(param);
                        item.SubsysItems.Add(subItem);
                        m_statusParamsForUpd[code] = param;
                    }
                    else
                    {
                        // Same class and subsystem as the previous entry, so the parameter joins
                        // the open subsystem.
                        param = new StatusParameterItem(entry.ParamName, "n/a");
                        subItem.ParamItems.Add(param);
                        m_statusParamsForUpd[code] = param;
                    }
                }
            }
            // Host parameters are added after all lexicon classes, so HostStatus comes last in the
            // collection.
            AddHostStatusParameters();
        }

        /// <summary>
        /// Adds one HostStatus class with five subsystems: StateMachines, StatusPackets,
        /// SubsystemStatus, FanSpeeds and Temperatures. Each parameter is appended to its subsystem
        /// and registered under its fixed code in the same step, so tree and map stay in step.
        /// </summary>
        private void AddHostStatusParameters()
        {
            StatusClassItem item = null;
            StatusSubsysItem subItem = null;
            StatusParameterItem param = null;

            // add the StateMachines status parameters
            item = new StatusClassItem("HostStatus");
            subItem = new StatusSubsysItem("StateMachines");
            // StateMachines parameters start as "Idle". StatusPackets start as "0", and the rest
            // start as "n/a".
            param = new StatusParameterItem("System", "Idle");
            subItem.ParamItems.Add(param);
            // Tree order follows the order of the adds, not the codes. For example, Errors is
            // listed after Collate although its code is lower, and Loader is listed after Cassette
            // the same way.
            int statusCode = 0x00100201;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Cassette", "Idle");
            subItem.ParamItems.Add(param);
            statusCode = 0x00100401;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Scan", "Idle");
            subItem.ParamItems.Add(param);
            statusCode = 0x00100501;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Collate", "Idle");
            subItem.ParamItems.Add(param);
            statusCode = 0x00100601;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Errors", "Idle");
            subItem.ParamItems.Add(param);
            statusCode = 0x00100301;
            m_statusParamsForUpd[statusCode] = param;
            item.SubsysItems.Add(subItem);

            //add the StatusPackets status parameters
            subItem = new StatusSubsysItem("StatusPackets");
            // Packet counters start at "0" rather than "n/a", so they read as counts before any
            // packet arrives.
            param = new StatusParameterItem("NumberReceived","0");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070101;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("TimeLastReceived", "0");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070102;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("DSPTimeStamp", "0");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070103;
            m_statusParamsForUpd[statusCode] = param;
            item.SubsysItems.Add(subItem);

            // add the SubsystemStatus parameters
            subItem = new StatusSubsysItem("SubsystemStatus");
            param = new StatusParameterItem("FastStage","n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070105;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("SlowStage", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070106;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("AutoFocus", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070107;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Cassette", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070109;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Loader", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070108;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Door", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C07010A;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("RedLaser", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C07010B;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("GreenLaser", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C07010C;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("DAQ", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C07010D;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("Trace", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C07010E;
            m_statusParamsForUpd[statusCode] = param;
            item.SubsysItems.Add(subItem);

            // add the Fan Speed parameters
            subItem = new StatusSubsysItem("FanSpeeds");
            param = new StatusParameterItem("EMODFan1","n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C07010F;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("EMODFan2", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070110;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("LaserFan", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070111;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("DriverFan", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070112;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("SystemFan", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070113;
            m_statusParamsForUpd[statusCode] = param;
            item.SubsysItems.Add(subItem);

            // add the Temperature parameters
            subItem = new StatusSubsysItem("Temperatures");
            param = new StatusParameterItem("ALBoardCassetteDriver ", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070114;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("ALBoardArmDriver ", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070115;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("ALBoardDoorDriver ", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070116;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("LaserBoard", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070117;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("DriverBoard", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070118;
            m_statusParamsForUpd[statusCode] = param;
            param = new StatusParameterItem("PMTBoard", "n/a");
            subItem.ParamItems.Add(param);
            statusCode = 0x0C070119;
            m_statusParamsForUpd[statusCode] = param;
            item.SubsysItems.Add(subItem);

            // One Add call, which raises the ObservableCollection change notification for the
            // whole host class.
            this.Add(item);
        }

        /// <summary>
        /// Linear, case-sensitive search by exact name that returns the first match, or null if
        /// none matches. When the lexicon yields the same class name twice, the later item is never
        /// returned.
        /// </summary>
        public StatusClassItem this[string name]
        {
            get
            {
                foreach(StatusClassItem item in this)
                {
                    if (item.ClassName == name)
                        return item;
                }
                return null;
            }
        }

        /// <summary>
        /// For an unknown code, returns false and changes nothing. Otherwise sets Value on the
        /// shared parameter instance, so the tree holding it shows the new text. For example,
        /// UpdateStatusValue(0x0C070101, "5") sets StatusPackets/NumberReceived to "5" and returns
        /// true.
        /// </summary>
        public bool UpdateStatusValue(int byteCode, string valString)
        {
            if (!m_statusParamsForUpd.ContainsKey(byteCode))
                return false;
            m_statusParamsForUpd[byteCode].Value = valString;
            return true;
        }
    }
    /// <summary>
    /// Top level of the tree. Its name is fixed at construction.
    /// </summary>
    public class StatusClassItem
    {
        private string m_class;
        private List<StatusSubsysItem> m_subsys;

        public StatusClassItem(string cls)
        {
            m_class = cls;
            m_subsys = new List<StatusSubsysItem>();
        }
        public string ClassName { get { return m_class; } }
        /// <summary>
        /// Returns the live list rather than a copy, which is how StatusColl appends subsystems
        /// after construction.
        /// </summary>
        public List<StatusSubsysItem> SubsysItems { get { return m_subsys; } }
    }
    /// <summary>
    /// Middle level of the tree. Its name is fixed at construction and is compared by the
    /// StatusColl constructor to decide whether to open a new subsystem.
    /// </summary>
    public class StatusSubsysItem
    {
        private string m_subsystem;
        private List<StatusParameterItem> m_params;

        public StatusSubsysItem(string subsys)
        {
            m_subsystem = subsys;
            m_params = new List<StatusParameterItem>();
        }

        public string SubsysName { get { return m_subsystem; } }
        /// <summary>
        /// Returns the live list that StatusColl appends parameters to.
        /// </summary>
        public List<StatusParameterItem> ParamItems { get { return m_params; } }
    }
}
