/*
 * Turns raw scanner status into display strings held in a status collection keyed by integer byte
 * codes. A refresh first asks the hardware status singleton to fill the shared Status buffer. It
 * then decodes each lexicon status code present in the collection according to the code's type
 * bits and lexicon attributes. Last, it writes host-side state, temperature, fan, DSP error and
 * readiness strings. The public getters can run that refresh before reading the manager's own
 * collection by subsystem name, by single byte code or as a full text snapshot.
 * StatusParameterItem is the name/value pair handed out by subsystem lookups, and it raises change
 * notifications when its value changes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Collections;
using System.Text;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Owns one status collection and one raw Status buffer, and fills either its own collection or
    /// one passed in by the caller.
    /// </summary>
    public class StatusInfoMgrClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the state machines, temperatures, fan speeds, limits and DSP error codes that
        /// only UpdateHostStatusParameters reads.
        /// </summary>
        private ScannerMgrClass m_scannerMgr;
        /// <summary>
        /// Refreshed in place by UpdateFullStatusCollection and by any getter called with
        /// needUpdate set, so readers of StatusCollection see the same instance change.
        /// </summary>
        private StatusColl m_StatusCollection = new StatusColl();

        public StatusColl StatusCollection
        {
            get { return m_StatusCollection; }
        }

        /// <summary>
        /// Raw status buffer filled by m_HWStatus.GetStatus; the utility methods read it without
        /// refreshing, so their results come from the last GetStatus call made in
        /// UpdateInstrumentStatus.
        /// </summary>
        private Status m_Status = new Status();
        private HWStatus m_HWStatus = HWStatus.Instance;
        /// <summary>
        /// Lexicon byte codes walked by UpdateInstrumentStatus; a code with no matching entry in
        /// the target collection is skipped.
        /// </summary>
        private List<int> m_StatusEntries = ScannerLexicon.Instance.ByteCodes(ScannerLexicon.LexiconEntryGroup.Status);              // do not alias

        public StatusInfoMgrClass(ScannerMgrClass scanMgr)
        {
            m_scannerMgr = scanMgr;
        }

        public void UpdateFullStatusCollection()
        {
            UpdateFullStatus(m_StatusCollection);
        }

        /// <summary>
        /// Writes into the caller's collection instead of m_StatusCollection, but still reuses the
        /// shared m_Status buffer, so it refreshes that buffer as a side effect.
        /// </summary>
        public void GetStatusInfo(StatusColl statusCollection)
        {
            UpdateFullStatus(statusCollection);
        }

        /// <summary>
        /// Returns all parameters of the named subsystem as one line, or an empty string when no
        /// subsystem has that name.
        /// </summary>
        public string GetSubsysStatusItemInfoString(string subsysName, bool needUpdate)
        {
            if (needUpdate)
            {
                UpdateFullStatus(m_StatusCollection);
            }

            string retStr = string.Empty;
            foreach (StatusClassItem classItem in m_StatusCollection)
            {
                foreach (StatusSubsysItem subsysItem in classItem.SubsysItems)
                {
                    if (subsysItem.SubsysName == subsysName)
                    {
                        for (int i = 0; i < subsysItem.ParamItems.Count; i++)
                        {
                            // For parameters Temp=30 and Fan=Ok this builds "Temp = 30, Fan = Ok";
                            // a separator is added only between items, never after the last one,
                            // and two subsystems with the same name are joined with no separator
                            // between them.
                            retStr += string.Format("{0} = {1}", subsysItem.ParamItems[i].Name,
                                subsysItem.ParamItems[i].Value);
                            if (i + 1 < subsysItem.ParamItems.Count)
                            {
                                retStr += ", ";
                            }
                        }
                    }
                }
            }
            return retStr;
        }

        /// <summary>
        /// Returns the parameter list of the first subsystem whose name matches, searching class
        /// items in collection order.
        /// </summary>
        public List<StatusParameterItem> GetSubsysStatusItems(string subsysName,
            bool needUpdate)
        {
            if (needUpdate)
            {
                UpdateFullStatus(m_StatusCollection);
            }

            foreach (StatusClassItem classItem in m_StatusCollection)
            {
                foreach (StatusSubsysItem subsysItem in classItem.SubsysItems)
                {
                    if (subsysItem.SubsysName == subsysName)
                    {
                        return subsysItem.ParamItems;
                    }
                }
            }
            // Null, not an empty list, tells the caller that no subsystem matched.
            return null;
        }

        /// <summary>
        /// Looks a single value up directly by byte code instead of walking classes and subsystems.
        /// </summary>
        public string GetStatusItemValueString(int byteCode, bool needUpdate)
        {
            if (needUpdate)
            {
                UpdateFullStatus(m_StatusCollection);
            }

            string retStr = string.Empty;
            // A code not held by the collection yields an empty string rather than an exception.
            if (m_StatusCollection.m_statusParamsForUpd.ContainsKey(byteCode))
            {
                retStr = m_StatusCollection.m_statusParamsForUpd[byteCode].Value;
            }
            return retStr;
        }

        /// <summary>
        /// Instrument values come first and host values second; if the hardware read fails, the
        /// instrument part returns early but the host values are still written.
        /// </summary>
        private void UpdateFullStatus(StatusColl statusCollection)
        {
            UpdateInstrumentStatus(statusCollection);
            UpdateHostStatusParameters(statusCollection);
        }


        #region INSTRUMENT STATUS
        private void UpdateInstrumentStatus(StatusColl statusCollection)
        {
            // When GetStatus fails, every instrument value keeps whatever it held before, so the
            // display shows stale data rather than blanks.
            if (statusCollection == null
                || m_HWStatus.GetStatus(m_Status) == false)
            {
                return;
            }

            foreach (int statusEntry in m_StatusEntries)
            {
                if (statusCollection.m_statusParamsForUpd.ContainsKey(statusEntry))
                {
                    LexiconEntry statusLexEntry = ScannerLexicon.Instance[statusEntry];
                    byte[] tstb = BitConverter.GetBytes(statusEntry);       // BYTE CODE LITTLE ENDIAN : [0][1][2][3] -> Subsys|Class|ValSelect
                    // Bits 6 and 7 of the lowest byte pick the value type: for a low byte of 0x41,
                    // 0x41 & 0xC0 gives 0x40 and the float branch runs; a code with both bits set
                    // matches no branch and is left unchanged.
                    if ((statusEntry & 0x000000c0) == 0x00000000)       // [0]  = Subsys | 00
                    {
                        // Enumerated values hold another lexicon byte code, and that entry's
                        // ParamName becomes the text shown.
                        if (statusLexEntry.Attr.EnumeratedStatusVal)
                        {
                            int iss = m_Status.GetIntValue(statusEntry);
                            // A raw value of zero is not looked up, so the previous text stays in
                            // place.
                            if (iss != 0)
                            {
                                statusCollection.m_statusParamsForUpd[statusEntry].Value
                                    = ScannerLexicon.Instance[iss].ParamName;
                            }
                        }
                        else
                        {
                            if (statusLexEntry.Attr.DisplayFormat == "")
                            {
                                statusCollection.m_statusParamsForUpd[statusEntry].Value 
                                    = string.Format("{0}", m_Status.GetIntValue(statusEntry));
                            }
                            else
                            {
                                // Integer values are offset, scaled, then rounded: raw 250 with
                                // offset 50 and scale 0.5 gives (250 - 50) * 0.5 = 100, which
                                // DisplayFormat then formats.
                                int iVal = (int)Math.Round((m_Status.GetIntValue(statusEntry)
                                    - statusLexEntry.Attr.DisplayOffset) * statusLexEntry.Attr.DisplayScale);
                                statusCollection.m_statusParamsForUpd[statusEntry].Value
                                    = string.Format(statusLexEntry.Attr.DisplayFormat, iVal);
                            }
                        }
                    }
                    else if ((statusEntry & 0x000000c0) == 0x00000040)      //  [1] = Subsys | 64
                    {
                        if (statusLexEntry.Attr.DisplayFormat == "")
                        {
                            // Without a display format, floats are shown raw with ten decimal
                            // places.
                            statusCollection.m_statusParamsForUpd[statusEntry].Value 
                                = string.Format("{0:F10}", m_Status.GetFloatValue(statusEntry));
                        }
                        else
                        {
                            // Same offset and scale as the integer path, but the result stays a
                            // double and is not rounded.
                            double dVal = (m_Status.GetFloatValue(statusEntry) - statusLexEntry.Attr.DisplayOffset) * statusLexEntry.Attr.DisplayScale;
                            statusCollection.m_statusParamsForUpd[statusEntry].Value 
                                = string.Format(statusLexEntry.Attr.DisplayFormat, dVal);
                        }
                    }
                    else if ((statusEntry & 0x000000c0) == 0x00000080)      // [2] = Subsys | 128
                    {
                        // Only the entry whose high bit is the word's starting bit decodes the
                        // packed word; the other sub-field codes fail this test and are filled in
                        // while the first entry is processed.
                        if (statusLexEntry.Attr.HighBitPos == statusLexEntry.Attr.StartingBit)
                        {
                            uint packedStatusVal = m_Status.GetUInt32Value(statusEntry);
                            // Walks consecutive byte codes (statusEntry, statusEntry + 1, ...)
                            // through the lexicon, decoding one field of the same 32-bit word per
                            // step.
                            for (int offset = 0; ; offset++)
                            {
                                LexiconEntry subStatusLexEntry = ScannerLexicon.Instance[statusEntry + offset];
                                if (subStatusLexEntry.Attr.Packing == LexiconAttribute.PackingType.UInt16)
                                {
                                    double dVal = 0.0;
                                    // Current and drive fields get their own scaling, which
                                    // depends on board revision and on other status values; every
                                    // other 16-bit field uses offset and scale.
                                    if (subStatusLexEntry.Name.Contains("AFCurrent") 
                                        || subStatusLexEntry.Name.Contains("FSCurrent"))
                                    {
                                        dVal = GetScaledAfFsCurrentValue(packedStatusVal, subStatusLexEntry);
                                    }
                                    else if(subStatusLexEntry.Name.Contains("AFDrive") 
                                        || subStatusLexEntry.Name.Contains("FSDrive"))
                                    {
                                        dVal = GetScaledAfFsDriveValue(packedStatusVal, subStatusLexEntry);
                                    }
                                    else
                                    {
                                        dVal = (Status.GetUInt16Value(packedStatusVal, subStatusLexEntry.Attr.HighBitPos,
                                                subStatusLexEntry.Attr.LowBitPos) - subStatusLexEntry.Attr.DisplayOffset)
                                                    * subStatusLexEntry.Attr.DisplayScale;
                                    }
                                    statusCollection.m_statusParamsForUpd[statusEntry + offset].Value 
                                        = string.Format(subStatusLexEntry.Attr.DisplayFormat, dVal);
                                }
                                else if (subStatusLexEntry.Attr.Packing == LexiconAttribute.PackingType.Bit)
                                {
                                    // A single-bit field is shown as "True" or "False".
                                    bool bVal = Status.GetBit(packedStatusVal, subStatusLexEntry.Attr.HighBitPos);
                                    statusCollection.m_statusParamsForUpd[statusEntry + offset].Value = bVal.ToString();
                                }
                                else if (subStatusLexEntry.Attr.Packing == LexiconAttribute.PackingType.BitField)
                                {
                                    // Each bit becomes "X" when set or "-" when clear, with two
                                    // spaces after every fourth bit: six bits 1,0,1,1,0,1 show as
                                    // "X-XX  -X".
                                    BitArray bitArray = Status.GetBitFieldValue(packedStatusVal, subStatusLexEntry.Attr.HighBitPos, subStatusLexEntry.Attr.LowBitPos);
                                    string displayStr = "";
                                    for (int j = 0; j < bitArray.Length; j++)
                                    {
                                        displayStr += (bitArray[j] ? "X" : "-");
                                        if (j % 4 == 3)  // leave a space after 4 bits
                                        {
                                            displayStr += "  ";
                                        }
                                    }
                                    statusCollection.m_statusParamsForUpd[statusEntry + offset].Value 
                                        = displayStr;
                                }
                                // The field that ends at bit 0 is the last one in the word and
                                // stops the walk; the lexicon must mark that field, or the loop
                                // keeps reading further codes.
                                if (subStatusLexEntry.Attr.LowBitPos == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes values taken from the host side rather than the instrument status buffer, so they
        /// are refreshed even when the hardware read fails.
        /// </summary>
        private void UpdateHostStatusParameters(StatusColl statusCollection)
        {
            // Each state machine's current state is shown by its enum name.
            statusCollection.UpdateStatusValue(1049089, m_scannerMgr.MainState.ToString());
            statusCollection.UpdateStatusValue(1049601, m_scannerMgr.CassetteState.ToString());
            statusCollection.UpdateStatusValue(1049857, m_scannerMgr.ScanState.ToString());
            statusCollection.UpdateStatusValue(1050113, m_scannerMgr.CollateState.ToString());
            statusCollection.UpdateStatusValue(1049345, m_scannerMgr.ErrorState.ToString());

            // Counters and times from the hardware status singleton show how recent the instrument
            // data is.
            statusCollection.UpdateStatusValue(201785601, m_HWStatus.NumAtomsReceived.ToString());
            statusCollection.UpdateStatusValue(201785602, m_HWStatus.LastStatusTime.ToLongTimeString());
            statusCollection.UpdateStatusValue(201785603, m_HWStatus.DSPUpTimeStamp.TotalMilliseconds.ToString() + " ms");

            // Each reading is passed with its warning and alarm limits to the scanner manager's
            // GetStatus, whose string result is stored.
            statusCollection.UpdateStatusValue(201785620,
                m_scannerMgr.GetStatus(m_scannerMgr.ALCassetteDriverTemp, m_scannerMgr.ALCassetteDriverTempWarningLimit, m_scannerMgr.ALCassetteDriverTempAlarmLimit));
            statusCollection.UpdateStatusValue(201785621,
                m_scannerMgr.GetStatus(m_scannerMgr.ALArmDriverTemp, m_scannerMgr.ALArmDriverTempWarningLimit, m_scannerMgr.ALArmDriverTempAlarmLimit));
            statusCollection.UpdateStatusValue(201785622,
                m_scannerMgr.GetStatus(m_scannerMgr.ALDoorDriverTemp, m_scannerMgr.ALDoorDriverTempWarningLimit, m_scannerMgr.ALDoorDriverTempAlarmLimit));
            // The laser entry also appends the raw temperature with two decimals in brackets after
            // the status text.
            statusCollection.UpdateStatusValue(201785623,
                string.Format("{0} [{1:F2}]", m_scannerMgr.GetStatus(m_scannerMgr.LaserTemp, m_scannerMgr.LaserTempWarningLimit, m_scannerMgr.LaserTempAlarmLimit), m_scannerMgr.LaserTemp));
            statusCollection.UpdateStatusValue(201785624,
                m_scannerMgr.GetStatus(m_scannerMgr.DriverTemp, m_scannerMgr.DriverTempWarningLimit, m_scannerMgr.DriverTempAlarmLimit));
            statusCollection.UpdateStatusValue(201785625,
                m_scannerMgr.GetStatus(m_scannerMgr.PMTTemp, m_scannerMgr.PMTTempWarningLimit, m_scannerMgr.PMTTempAlarmLimit));

            statusCollection.UpdateStatusValue(201785615,
                m_scannerMgr.GetStatus(m_scannerMgr.EMODFan1Speed, m_scannerMgr.EMODFan1WarningLimit, m_scannerMgr.EMODFan1AlarmLimit));
            statusCollection.UpdateStatusValue(201785616,
                m_scannerMgr.GetStatus(m_scannerMgr.EMODFan2Speed, m_scannerMgr.EMODFan2WarningLimit, m_scannerMgr.EMODFan2AlarmLimit));
            statusCollection.UpdateStatusValue(201785617,
                m_scannerMgr.GetStatus(m_scannerMgr.EMODFan2Speed, m_scannerMgr.EMODFan2WarningLimit, m_scannerMgr.EMODFan2AlarmLimit));
            statusCollection.UpdateStatusValue(201785618,
                m_scannerMgr.GetStatus(m_scannerMgr.DriverFanSpeed, m_scannerMgr.DriverFanWarningLimit, m_scannerMgr.DriverFanAlarmLimit));
            statusCollection.UpdateStatusValue(201785619,
                m_scannerMgr.GetStatus(m_scannerMgr.SystemFanSpeed, m_scannerMgr.SystemFanWarningLimit, m_scannerMgr.SystemFanAlarmLimit));

            // Each DSP error value is cast to int and compared with that subsystem's own constant;
            // a match shows "Ok", and anything else shows "Error(...)" with the value's own text.
            statusCollection.UpdateStatusValue(201785607,
                (int)m_scannerMgr.AutoFocusDSPError == 33753345 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.AutoFocusDSPError));
            statusCollection.UpdateStatusValue(201785605,
                (int)m_scannerMgr.FastStageDSPError == 33622273 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.FastStageDSPError));
            statusCollection.UpdateStatusValue(201785606,
                (int)m_scannerMgr.SlowStageDSPError == 33687553 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.SlowStageDSPError));
            statusCollection.UpdateStatusValue(201785608,
                (int)m_scannerMgr.LoaderDSPError == 50464257 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.LoaderDSPError));
            statusCollection.UpdateStatusValue(201785609,
                (int)m_scannerMgr.CassetteDSPError == 50399745 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.CassetteDSPError));
            statusCollection.UpdateStatusValue(201785610,
                (int)m_scannerMgr.DoorDSPError == 50529793 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.DoorDSPError));
            statusCollection.UpdateStatusValue(201785614,
                (int)m_scannerMgr.TraceDSPError == 2114063105 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.TraceDSPError));
            statusCollection.UpdateStatusValue(201785612,
                (int)m_scannerMgr.GreenLaserDSPError == 67240705 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.GreenLaserDSPError));
            statusCollection.UpdateStatusValue(201785611,
                (int)m_scannerMgr.RedLaserDSPError == 67306241 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.RedLaserDSPError));
            statusCollection.UpdateStatusValue(201785613,
                (int)m_scannerMgr.DAQDSPError == 83953154 ? "Ok"
                    : string.Format("Error({0})", m_scannerMgr.DAQDSPError));

            // build display string for dsp ready state
            int byteCode = 2114322436;
            string dataFormat = ScannerLexicon.Instance[byteCode].Attr.DisplayFormat;
            // An entry with no display format falls back to the plain "{0}" format.
            if (dataFormat == "")
                dataFormat = "{0}";
            statusCollection.UpdateStatusValue(byteCode,
                string.Format(dataFormat, m_scannerMgr.Instrument.DSPInstr.JTagHostSent));
        }
        #endregion


        /// <summary>
        /// For use by UI (reporting dialog). The string does not end in new-line.
        /// </summary>
        public string GetFullStatusSnapshotString(string nameValueDivider, bool needUpdate)
        {
            StringBuilder sb = new StringBuilder();
            if (needUpdate)
            {
                UpdateFullStatus(m_StatusCollection);
            }

            string s = string.Empty;
            foreach (int statusEntry in m_StatusCollection.m_statusParamsForUpd.Keys)
            {
                s = string.Format("{0}{1}{2}", ScannerLexicon.Instance[statusEntry].FQName, nameValueDivider,
                    m_StatusCollection.m_statusParamsForUpd[statusEntry].Value);
                sb.AppendLine(s);
            }
            // TrimEnd with an empty character array trims trailing white space, which drops the
            // last line break and also any trailing spaces of the last value.
            return sb.ToString().TrimEnd(new char[] { });
        }

        #region Utility

        /// <summary>
        /// Get the driver board hw revision.
        /// </summary>
        /// <returns>Return -1 if revision is not supported else return the revision number.</returns>
        private int GetDriverBoardHWRevisionNum()
        {
            // Any value other than the expected constant returns -1, which makes
            // GetScaledAfFsCurrentValue return zero.
            if (m_Status.GetIntValue(2139488258) != 2139554050)
            {
                // unsupported revision
                return -1;
            }

            int statusEntry = 2139488899;
            LexiconEntry tempLexEntry = ScannerLexicon.Instance[statusEntry]; 
            // The revision is the 16-bit field of the packed word whose bit positions are given by
            // that word's lexicon entry, so zero and positive values are both possible.
            return Status.GetUInt16Value(m_Status.GetUInt32Value(statusEntry), tempLexEntry.Attr.HighBitPos, tempLexEntry.Attr.LowBitPos);
        }

        /// <summary>
        /// Get whether the ELMO S2 polarity bit is set.
        /// </summary>
        /// <param name="isAF">Indicate whether the polarity bit is for AF motor.</param>
        /// <returns>Return non-zero value signify ELMO S2 polarity is set.</returns>
        private ushort GetElmoS2BitValue(bool isAF)
        {
            int errCode = 0;
            if (isAF)
            {
                // The choice of code only selects which field's bit positions are read; both
                // fields come from the same packed word.
                errCode = 2139488907;
            }
            else
            {
                errCode = 2139488909;
            }
            int packedDataCode = 2139488899;
            uint packedElmoS2 = m_Status.GetUInt32Value(packedDataCode);
            LexiconEntry lexEntryDetail = ScannerLexicon.Instance[errCode];
            // Masking with 4 keeps only bit 2 of the field, so the result is either 0 or 4.
            return (ushort)(Status.GetUInt16Value(packedElmoS2, lexEntryDetail.Attr.HighBitPos, lexEntryDetail.Attr.LowBitPos) & 4);
        }

        /// <summary>
        /// Get the scalled value for af/fs current drive value.
        /// </summary>
        /// <param name="packedCurrentVal">The AF FS packed current value.</param>
        /// <param name="entryAfFs">The AF FS lexicon entry.</param>
        /// <returns>The scalled value for af/fs current.</returns>
        private double GetScaledAfFsCurrentValue(uint packedCurrentVal, LexiconEntry entryAfFs)
        {
            // Stays zero for names that are not current fields and for an unsupported board
            // revision.
            double dVal = 0;
            if (entryAfFs.Name.Contains("AFCurrent") || entryAfFs.Name.Contains("FSCurrent"))
            {
                double maskCurrentCountsScaleFactor = 0;
                double currCountOffset = 0;
                int handBoardRev = GetDriverBoardHWRevisionNum();
                if (handBoardRev > 0)
                {
                    // Newer boards scale counts with no offset: a raw 2048 gives 2048 *
                    // 0.00048828125 = 1.0, negated when the matching polarity bit reads zero.
                    maskCurrentCountsScaleFactor = 0.00048828125;
                    dVal = Status.GetUInt16Value(packedCurrentVal, entryAfFs.Attr.HighBitPos, entryAfFs.Attr.LowBitPos) * maskCurrentCountsScaleFactor;
                    if (GetElmoS2BitValue(entryAfFs.Name.Contains("AFCurrent")) == 0)
                    {
                        dVal = dVal * -1;
                    }
                }
                else if (handBoardRev == 0)
                {
                    // Revision 0 subtracts a count offset first: a raw 12288 gives (12288 - 10240)
                    // * 0.001252001953125 = 2.5641, with no polarity check.
                    maskCurrentCountsScaleFactor = 0.001252001953125;
                    currCountOffset = 10240;
                    dVal = (Status.GetUInt16Value(packedCurrentVal, entryAfFs.Attr.HighBitPos, entryAfFs.Attr.LowBitPos) - currCountOffset) * maskCurrentCountsScaleFactor;
                }
            }
            return dVal;
        }

        /// <summary>
        /// Get the scalled value for af/fs drive value.
        /// </summary>
        /// <param name="packedDriveVal">The AF FS packed drive value.</param>
        /// <param name="entryAfFs">The AF FS lexicon entry.</param>
        /// <returns>The scalled value for af/fs drive.</returns>
        private double GetScaledAfFsDriveValue(uint packedDriveVal, LexiconEntry entryAfFs)
        {
            // Names that are not drive fields return zero without reading the packed value.
            double dVal = 0;
            if (!entryAfFs.Name.Contains("AFDrive") && !entryAfFs.Name.Contains("FSDrive"))
            {
                return dVal;
            }
           
            // A raw 11264 gives (11264 - 10240) * 0.00101669921875 = 1.0411; raw counts below
            // 10240 give negative values.
            dVal = (Status.GetUInt16Value(packedDriveVal, entryAfFs.Attr.HighBitPos, entryAfFs.Attr.LowBitPos) - 10240d) * 0.00101669921875;

            if(entryAfFs.Name.Contains("AFDrive"))
            {
                // Only the autofocus drive is further multiplied by a float read from the status
                // buffer, so that buffer must already be filled.
                dVal = dVal * (double)m_Status.GetFloatValue(33754954);
            }

            return dVal;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// Name/value pair whose Value changes raise PropertyChanged, so bound views refresh when a
    /// status update writes new text.
    /// </summary>
    public class StatusParameterItem : INotifyPropertyChanged, ICloneable
    {
        private string m_name;
        private string m_val;

        public StatusParameterItem(string Name, string Val)
        {
            m_name = Name;
            m_val = Val;
        }

        public string Name
        {
            get { return m_name; }
            // Name raises a notification on every set, even when the value is the same.
            set
            {
                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Value
        {
            get { return m_val; }
            // Value notifies only when the text differs, so repeated refreshes with unchanged
            // readings raise no events.
            set
            {
                if (value != m_val)
                {
                    m_val = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Copies fields directly, so no change notifications are raised; a null source leaves the
        /// item unchanged.
        /// </summary>
        public void CopyFrom(StatusParameterItem item)
        {
            if (item != null)
            {
                m_name = item.m_name;
                m_val = item.m_val;
            }
        }

        #region INotifyPropertyChanged Members
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies both strings and the event's delegate field, so the clone starts
        /// with the same subscribers as the original.
        /// </summary>
        public object Clone()
        {
            return (StatusParameterItem)this.MemberwiseClone();
        }

        #endregion 
    }
}
