/*
 * Exposes the properties of a scan-protocol UI object as property-grid items, reading and writing
 * each value through a PropertyDescriptor on that object. Each item pairs the live target with a
 * second descriptor on the target's DefaultValueCopy, which supplies the value that Reset restores
 * and the fallback for PreviousValue. ScanRegionClass and FileNamingPrefixClass values are cloned
 * wherever they pass through an item. Four string-valued items (XDRRatioAsString,
 * ImageFileSizeAsString, ScanTimeAsString, FileNameAsString) are held only on the item in Value
 * and PreviousValue. When the Value dependency property changes, the owning ScanProtocolParamCtrl
 * is notified, and a subclass narrows the scan-resolution choices to those the owner allows.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using QuaneniaSoftware.Windows.Controls.PropertyGrid;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

using Agilent.MicroArrayScanner.UtilLib;

using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// One grid row bound to a single property of a ScanProtocolUIClass, with an optional default
    /// taken from that object's DefaultValueCopy.
    /// </summary>
    public class ScanProtocolPropertyItem : PropertyGridPropertyItem
    {
        public ScanProtocolParamCtrl PropertyCtrl { get; set; }
        public ScanProtocolPropertyGrid PropertyParentGrid { get; set; }
        public ScanProtocolPropertyGridDataAccessorItem PropertyItemCtrl { get; set; }

        public PropertyDescriptor TargetDescriptor { get; set; }
        public PropertyDescriptor DefaultValueDescriptor { get; set; }
        public ScanProtocolUIClass Target { get; set; }
        public ScanProtocolClass DefaultTarget { get; set; }
        /// <summary>
        /// Null means no previous value has been stored, so PreviousValue falls back to
        /// DefaultValue.
        /// </summary>
        private object m_PreviousValue = null;

        /// <summary>
        /// With no target descriptor, the item is named after itemName and its value is left unset.
        /// With a target, the initial value is read through targetPD.
        /// </summary>
        public ScanProtocolPropertyItem(ScanProtocolParamCtrl Owner, string category, string itemName, ScanProtocolUIClass target, PropertyDescriptor targetPD, PropertyDescriptor defaultPD)
            : base()
        {
            Name = itemName;
            PropertyCtrl = Owner;
            Category = category;
            if (targetPD != null)
            {
                DisplayName= targetPD.DisplayName;
                // ValueName is used for internal programming
                ValueName = targetPD.Name;
                ValueType = targetPD.PropertyType;
                if (target != null)
                {
                    object theValue = targetPD.GetValue(target);
                    // These two types are cloned, so the grid edits a copy and not the instance
                    // held by the target.
                    if ((theValue is ScanRegionClass) || (theValue is FileNamingPrefixClass))
                    {
                        Value = ((Observable)theValue).Clone();
                    }
                    else
                    {
                        Value = theValue;
                    }
                }
                IsReadOnly = targetPD.IsReadOnly;
            }
            else
            {
                DisplayName = itemName;
                ValueName = itemName;
            }

            Target = target;
            TargetDescriptor = targetPD;     
            // If a default copy and descriptor exist, the default is read from the copy. Otherwise
            // the four string items take their current value as their default.
            if ((defaultPD != null) && (target.DefaultValueCopy != null))
            {
                DefaultValue = defaultPD.GetValue(target.DefaultValueCopy);
            }
            else if ((itemName == "XDRRatioAsString") || (itemName == "ImageFileSizeAsString") || (itemName == "ScanTimeAsString") || (itemName == "FileNameAsString"))
            {
                DefaultValue = Value;
            }
            DefaultValueDescriptor = defaultPD;
            DefaultTarget = target.DefaultValueCopy;
            Description = GetTargetItemDescription();
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of the target property whose name equals Name, or
        /// an empty string if there is no name, no target or no such attribute.
        /// </summary>
        protected string GetTargetItemDescription()
        {
            if ((Name == "") || (Target == null))
            {
                return "";
            }
            AttributeCollection tempAttrs = TypeDescriptor.GetProperties(Target)[Name].Attributes;
            if (tempAttrs.Count <= 0)
                return "";
            DescriptionAttribute por = (DescriptionAttribute)tempAttrs[typeof(DescriptionAttribute)];
            if (por != null)
                return por.Description;
            else
                return "";
        }

        /// <summary>
        /// Re-reads value and default from the target, as in the constructor, and recomputes
        /// read-only state. In editor mode, a default copy that is AgilentDefined or IsLocked also
        /// makes the item read-only.
        /// </summary>
        public void ResetInitialValues(bool inEditorMode)
        {
            bool newReadOnlyState = false;
            if (Target != null)
            {
                if (TargetDescriptor != null)
                {
                    object theValue = TargetDescriptor.GetValue(Target);
                    if ((theValue is ScanRegionClass) || (theValue is FileNamingPrefixClass))
                    {
                        Value = ((Observable)theValue).Clone();
                    }
                    else
                    {
                        Value = theValue;
                    }
                    newReadOnlyState = newReadOnlyState || TargetDescriptor.IsReadOnly;
                }
                if (Target.DefaultValueCopy != null)
                {
                    if (DefaultValueDescriptor != null)
                    {
                        DefaultValue = DefaultValueDescriptor.GetValue(Target.DefaultValueCopy);
                    }
                    else
                    {
                        // Without a default descriptor the current value serves as the default.
                        // DefaultValue is set the same way when there is no default copy at all.
                        DefaultValue = Value;
                    }
                    if (inEditorMode)
                    {
                        newReadOnlyState = newReadOnlyState || (Target.DefaultValueCopy.AgilentDefined || Target.DefaultValueCopy.IsLocked);
                    }
                }
                else
                {
                    DefaultValue = Value;
                }
                // Re-initialising starts the undo point from the default rather than from the
                // current value.
                PreviousValue = DefaultValue;
            }
            IsReadOnly = newReadOnlyState;
            if (PropertyItemCtrl != null)
            {
                // For a file-naming prefix, the child row named "Customized" is enabled only when
                // the item is editable and the prefix reports IsCustomized.
                if (Value is FileNamingPrefixClass)
                {
                    foreach (PropertyGridDataAccessorItem item in PropertyItemCtrl.ChildItems.Values)
                    {
                        if (item.ValueName == "Customized")
                        {
                            item.IsEnabled = (!IsReadOnly) && ((FileNamingPrefixClass)Value).IsCustomized;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The getter prefers the live value on the target over the stored base value, so external
        /// changes to the target show up here.
        /// </summary>
        public override object Value
        {
            get
            {
                object theValue = base.Value;
                if ((TargetDescriptor != null) && (Target != null))
                {
                    theValue = TargetDescriptor.GetValue(Target);
                }
                return (theValue);
            }
            set
            {
                // A scan region is stored only on the item, as a clone, and is not written back to
                // the target.
                if (value is ScanRegionClass)
                {
                    base.Value = ((ScanRegionClass)value).Clone(); /// Need base class to fire event
                }
                else if (value is FileNamingPrefixClass)
                {
                    // A prefix gets two separate clones, one written to the target and one stored
                    // on the item, so they never share an instance.
                    if ((TargetDescriptor != null) && (Target != null))
                    {
                        TargetDescriptor.SetValue(Target, ((FileNamingPrefixClass)value).Clone());
                    }
                    base.Value = ((FileNamingPrefixClass)value).Clone(); /// Need base class to fire event
                }
                else if ((ValueName == "XDRRatioAsString") || (ValueName == "ImageFileSizeAsString") || (ValueName == "ScanTimeAsString") || (ValueName == "FileNameAsString"))
                {
                    base.Value = value; /// Need base class to fire event
                }
                else
                {
                    if ((TargetDescriptor != null) && (Target != null))
                    {
                        TargetDescriptor.SetValue(Target, value);
                    }
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// Like Value, the getter reads live from the default copy when both the descriptor and the
        /// copy are present.
        /// </summary>
        public override object DefaultValue
        {
            get
            {
                object theValue = base.DefaultValue;
                if ((DefaultValueDescriptor != null) && (DefaultTarget != null))
                {
                    theValue = DefaultValueDescriptor.GetValue(DefaultTarget);
                }
                return (theValue);
            }
            set
            {
                base.DefaultValue = value;
            }
        }

        /// <summary>
        /// Returns the stored previous value, or DefaultValue when none has been stored. A prefix
        /// assigned here is also written to the target as a clone.
        /// </summary>
        public object PreviousValue
        {
            get
            {
                if (m_PreviousValue == null)
                    return DefaultValue;
                return m_PreviousValue;
            }
            set
            {
                if (value is ScanRegionClass)
                {
                    m_PreviousValue = ((ScanRegionClass)value).Clone();
                }
                else if (value is FileNamingPrefixClass)
                {
                    if ((TargetDescriptor != null) && (Target != null))
                    {
                        TargetDescriptor.SetValue(Target, ((FileNamingPrefixClass)value).Clone());
                    }
                    m_PreviousValue = ((FileNamingPrefixClass)value).Clone();
                }
                else if ((ValueName == "XDRRatioAsString") || (ValueName == "ImageFileSizeAsString") || (ValueName == "ScanTimeAsString"))
                {
                    m_PreviousValue = value;
                }
                else if (ValueName == "FileNameAsString")
                {
                    m_PreviousValue = value;
                }
                else
                {
                    m_PreviousValue = value;
                }
            }
        }

        /// <summary>
        /// Restores the default. The restore method depends on the value's type or on ValueName.
        /// </summary>
        public override void Reset()
        {
            if (ValueType == typeof(ScanRegionClass))
            {
                // A scan region is reset by renaming the owner's current protocol's region rather
                // than by assigning Value.
                PropertyCtrl.CurProtocol.ScanRegionName = ((ScanRegionClass)DefaultValue).Name;
            }
            else if (ValueType == typeof(FileNamingPrefixClass))
            {
                Value = ((FileNamingPrefixClass)DefaultValue).Clone();
                if ((TargetDescriptor != null) && (Target != null))
                {
                    TargetDescriptor.SetValue(Target, ((FileNamingPrefixClass)DefaultValue).Clone());
                }
                // Child rows of the prefix are refreshed after the new clone is in place.
                PropertyItemCtrl.ResetChild();
            }
            else if ((ValueName == "XDRRatioAsString") || (ValueName == "ImageFileSizeAsString") || (ValueName == "ScanTimeAsString") || (ValueName == "FileNameAsString"))
            {
                // These string items bypass the target in the Value setter, so the default is
                // pushed to the target explicitly here.
                if ((TargetDescriptor != null) && (Target != null))
                {
                    TargetDescriptor.SetValue(Target, DefaultValue);
                }
                Value = DefaultValue;
            }
            else
            {
                Value = DefaultValue;
            }
        }
        /// <summary>
        /// For XDRRatioAsString, reset is offered only if the target allows the default ratio. For
        /// example, a default string whose parsed ratio fails IsAllowedXDRLoPMTRatio disables reset
        /// even when the base class would allow it.
        /// </summary>
        public override bool? CanReset
        {
            get
            {
                bool? canReset = base.CanReset;
                if ((canReset == true) && (ValueName == "XDRRatioAsString"))
                {
                    canReset = Target.IsAllowedXDRLoPMTRatio(ScanProtocolUIClass.StringToXDRRatio(DefaultValue.ToString()));
                }
                return (canReset);
            }
            set
            {
                base.CanReset = value;
            }
        }
        /// <summary>
        /// Hook for subclasses to rebuild StandardValues. The base item has no list to load.
        /// </summary>
        public virtual void LoadStandardValues()
        {
        }
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if ((e.PropertyName == "Value") && (PropertyCtrl != null) && (Value as FileNamingPrefixClass != null))
            {
            }
        }

        /// <summary>
        /// Tells the owning control whenever the Value dependency property changes, including
        /// changes made by Reset and ResetInitialValues.
        /// </summary>
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if ((e.Property.Name == "Value") && (PropertyCtrl != null))
            {
                PropertyCtrl.OnPropertyItemValueChanged(this);
            }
        }
    }
    /// <summary>
    /// Grid item for the scan resolution pass, whose list of choices depends on whether the owner
    /// allows high resolution.
    /// </summary>
    public class ScanResPassInfoPropertyItem : ScanProtocolPropertyItem
    {
        public ScanResPassInfoPropertyItem(ScanProtocolParamCtrl Owner, string category, string itemName, ScanProtocolUIClass target, PropertyDescriptor targetPD, PropertyDescriptor defaultPD)
            : base(Owner, category, itemName, target, targetPD, defaultPD)
        {
        }
        public override void LoadStandardValues()
        {
            // Starts from the converter's full list and keeps each pass type unless it is a
            // high-resolution type and AllowHiResolution is false.
            ArrayList oldValues = new ArrayList(PropertyItemCtrl.Converter.GetStandardValues());
            ArrayList allowedOptions = new ArrayList();
            foreach (Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.ScanResPassType scanResPass in oldValues)
            {
                if ((PropertyCtrl.AllowHiResolution) || (!ScanProtocolClass.IsHiResolutionType(scanResPass)))
                {
                    allowedOptions.Add(scanResPass);
                }
            }
            StandardValues = allowedOptions;
            // Both the list and its string form are announced so bound editors refresh.
            OnPropertyChanged("StandardValues");
            OnPropertyChanged("StandardValuesAsStrings");
       }
        /// <summary>
        /// Backed directly by the base StandardValuesProperty dependency property, so the filtered
        /// list replaces the one the grid shows.
        /// </summary>
        public override IEnumerable StandardValues
        {
            get
            {
                return ((IEnumerable)GetValue(PropertyGridPropertyItem.StandardValuesProperty));
            }
            set
            {
                SetValue(PropertyGridPropertyItem.StandardValuesProperty, value);
            }
        }
    }
}
