/*
 * Maps each slot state to display data (a label, an RGB color and a blink flag) parsed from
 * comma-separated text in the enum value's Description attribute. GetDesc fetches that text,
 * SlotCtrl parses it, and the single shared lookup builds one SlotCtrl per listed state on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class SlotCtrl
    {
        public SlotCtrl(SlotStateType slotType)
        {
            try
            {
                // Expects "label,R,G,B,blink"; the fallback "Unknown,255,64,64,true" yields
                // StateString "Unknown", color (255,64,64) and Blinking true. Fewer than five
                // parts or a number outside 0–255 throws.
                string[] color = SlotStatusLookup.GetDesc(slotType).Split(',');
                this.StateString = color[0];
                byte R = Convert.ToByte(color[1]);
                byte G = Convert.ToByte(color[2]);
                byte B = Convert.ToByte(color[3]);
                RGBColor = Color.FromRgb(R, G, B);
                // Case-sensitive substring test, so "True" gives false.
                Blinking = color[4].Contains("true");
            }
            catch (Exception ex)
            {
                // Any parse failure is absorbed; properties set before the failing step keep their
                // values and the rest stay at defaults.
                string.Concat(ex.Message, ": ", slotType.ToString());
            }
        }

        public string StateString { get; private set; }

        public bool Blinking { get; private set; }

        public System.Windows.Media.Color RGBColor { get; private set; }
    }

    public class SlotStatusLookup : System.Collections.Generic.Dictionary<SlotStateType, SlotCtrl>
    {
        /// <summary>
        /// Created once when the type is first used, so every caller shares the same entries.
        /// </summary>
        private static SlotStatusLookup m_Instance = new SlotStatusLookup();

        public static SlotStatusLookup Instance
        {
            get { return m_Instance; }
        }

       static public string GetDesc(object value)
        {
            string desc = string.Empty;
            try
            {
                // A null value, or an enum number with no named field, throws
                // NullReferenceException and leads to the fallback. With no attribute, the bare
                // name is returned; it has no commas, so SlotCtrl parsing fails.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                desc = attributes.Length > 0 ? attributes[0].Description : value.ToString();
            }
            catch (NullReferenceException)
            {
                //swallow
            }
            finally
            {
                if (string.IsNullOrEmpty(desc))
                {
                    desc = "Unknown,255,64,64,true";
                }
            }
            return desc;
        }

        /// <summary>
        /// Add throws on a duplicate key, so each state may be listed only once.
        /// </summary>
        private SlotStatusLookup()
        {
            this.Add(SlotStateType.SLOT_AVAILABLE, new SlotCtrl(SlotStateType.SLOT_AVAILABLE));
            this.Add(SlotStateType.SLOT_PRESENT, new SlotCtrl(SlotStateType.SLOT_PRESENT));
            this.Add(SlotStateType.SLOT_NO_PROTOCOL, new SlotCtrl(SlotStateType.SLOT_NO_PROTOCOL));
            this.Add(SlotStateType.SLOT_READY, new SlotCtrl(SlotStateType.SLOT_READY));
            this.Add(SlotStateType.SLOT_INQUEUE, new SlotCtrl(SlotStateType.SLOT_INQUEUE));
            this.Add(SlotStateType.SLOT_READY_PRESENT, new SlotCtrl(SlotStateType.SLOT_READY_PRESENT));
            this.Add(SlotStateType.SLOT_READY_REMOVED, new SlotCtrl(SlotStateType.SLOT_READY_REMOVED));
            this.Add(SlotStateType.SLOT_INQ_PRESENT, new SlotCtrl(SlotStateType.SLOT_INQ_PRESENT));
            this.Add(SlotStateType.SLOT_INQ_REMOVED, new SlotCtrl(SlotStateType.SLOT_INQ_REMOVED));
            this.Add(SlotStateType.SLOT_LOADING, new SlotCtrl(SlotStateType.SLOT_LOADING));
            this.Add(SlotStateType.SLOT_SCANNING, new SlotCtrl(SlotStateType.SLOT_SCANNING));
            this.Add(SlotStateType.SLOT_SCANNING_PRESENT, new SlotCtrl(SlotStateType.SLOT_SCANNING_PRESENT));
            this.Add(SlotStateType.SLOT_EJECTING, new SlotCtrl(SlotStateType.SLOT_EJECTING));
            this.Add(SlotStateType.SLOT_CANCELLED, new SlotCtrl(SlotStateType.SLOT_CANCELLED));
            this.Add(SlotStateType.SLOT_COMPLETE, new SlotCtrl(SlotStateType.SLOT_COMPLETE));
            this.Add(SlotStateType.SLOT_ERROR, new SlotCtrl(SlotStateType.SLOT_ERROR));
        }
    }
}
