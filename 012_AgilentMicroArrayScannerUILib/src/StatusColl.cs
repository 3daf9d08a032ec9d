/*
 * Builds a three-level tree of status entries (class, then subsystem, then parameter) for display.
 * It also keeps a map from integer type codes to the parameter leaves in that tree. The
 * module-status lexicon fills the tree first, and a fixed host group is appended after it. Status
 * updates can then look up a leaf by its code and set its Value. That raises PropertyChanged, so
 * anything bound to the leaf refreshes without the tree being rebuilt.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UILib
{
	/// <summary>
	/// The collection is observable, so its top-level class items notify binders when added. The
	/// nested subsystem and parameter lists are plain Lists and raise no collection events.
	/// </summary>
	public class StatusColl : ObservableCollection<StatusClassItem>
	{
		/// <summary>
		/// Maps a type code to the single leaf that displays it. Assigning a code that is already
		/// present overwrites the entry, so the earlier leaf stays in the tree but is no longer
		/// reachable here.
		/// </summary>
		public Dictionary<int, StatusParameterItem> m_statusParamsForUpd = new Dictionary<int, StatusParameterItem>();
		/// <summary>
		/// The constructor does all population. The collection holds the lexicon classes in lexicon
		/// order, followed by one HostStatus class.
		/// </summary>
		public StatusColl()
		{

			// Grouping depends on this list's order. A new class or subsystem starts whenever the
			// name differs from the previous entry's name. For example, the class sequence A, B, A
			// produces two separate "A" items.
			List<int> lexicons=ScannerLexicon.Instance.ByteCodes(ScannerLexicon.LexiconEntryGroup.ModuleStatus);
			string curclass="";
			StatusClassItem statclass=null;
			StatusSubsysItem statsub=null;
			StatusParameterItem statparam=null;
			
			foreach(int type in lexicons)
			{
				LexiconEntry entry=ScannerLexicon.Instance[type];
				// On a class change the code starts a fresh class with a fresh subsystem and
				// places this entry as its first leaf. The subsystem check below is skipped,
				// because statsub belonged to the old class.
				if(entry.ClassName != curclass)
				{
					curclass=entry.ClassName;
					
					statclass=new StatusClassItem(entry.ClassName);
					statsub=new StatusSubsysItem(entry.SubSystemName);
					statparam=new StatusParameterItem(entry.ParamName, "n/a");
					statsub.ParamItems.Add(statparam);
					statclass.SubsysItems.Add(statsub);
					this.Add(statclass);
					m_statusParamsForUpd[type]=statparam;
					continue;
				}
				// The class is unchanged but the subsystem differs, so a new subsystem is opened
				// under the current class.
				if(entry.SubSystemName != statsub.SubsysName)
				{
					statsub=new StatusSubsysItem(entry.SubSystemName);
					statparam=new StatusParameterItem(entry.ParamName, "n/a");
					statsub.ParamItems.Add(statparam);
					statclass.SubsysItems.Add(statsub);
					m_statusParamsForUpd[type]=statparam;
					continue;
				}
				// The class and subsystem are both unchanged, so this entry becomes another leaf
				// of the current subsystem.
				statparam=new StatusParameterItem(entry.ParamName, "n/a");
				statsub.ParamItems.Add(statparam);
				m_statusParamsForUpd[type]=statparam;
				continue;
			}
			// This runs last, so HostStatus is the final item, and its codes overwrite any lexicon
			// entries that use the same code.
			AddHostStatusParameters();
		}

		/// <summary>
		/// Adds the HostStatus class with five subsystems. Each leaf is paired with a fixed code,
		/// and its initial text is shown until the first update arrives.
		/// </summary>
		private void AddHostStatusParameters()
		{
			StatusClassItem statclass=null;
			StatusSubsysItem statsub=null;
			StatusParameterItem statparam=null;
			statclass=new StatusClassItem("HostStatus");

			//add anything we want to display which is in the host
			statsub=new StatusSubsysItem("StateMachines");
			statparam=new StatusParameterItem("System", "Idle");
			statsub.ParamItems.Add(statparam);
			// The same statparam variable is reused for every leaf. Each leaf must be stored in
			// the map before the variable is reassigned; otherwise the code ends up pointing at
			// the next parameter.
			int type=1049089;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Cassette", "Idle");
			statsub.ParamItems.Add(statparam);
			type=1049601;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Scan", "Idle");
			statsub.ParamItems.Add(statparam);
			type=1049857;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Collate", "Idle");
			statsub.ParamItems.Add(statparam);
			type=1050113;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Errors", "Idle");
			statsub.ParamItems.Add(statparam);
			type=1049345;
			m_statusParamsForUpd[type]=statparam;
			// The subsystem is attached only after all its leaves are added. The leaves are in the
			// map already, so updates can reach them either way.
			statclass.SubsysItems.Add(statsub);

			statsub=new StatusSubsysItem("StatusPackets");
			statparam=new StatusParameterItem("NumberReceived", "0");
			statsub.ParamItems.Add(statparam);
			type=201785601;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("TimeLastReceived", "0");
			statsub.ParamItems.Add(statparam);
			type=201785602;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("DSPTimeStamp", "0");
			statsub.ParamItems.Add(statparam);
			type=201785603;
			m_statusParamsForUpd[type]=statparam;
			statclass.SubsysItems.Add(statsub);

			statsub=new StatusSubsysItem("SubsystemStatus");
			statparam=new StatusParameterItem("FastStage", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785605;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("SlowStage", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785606;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("AutoFocus", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785607;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Cassette", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785609;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Loader", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785608;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Door", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785610;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("RedLaser", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785611;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("GreenLaser", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785612;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("DAQ", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785613;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("Trace", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785614;
			m_statusParamsForUpd[type]=statparam;
			statclass.SubsysItems.Add(statsub);
			
			
			statsub=new StatusSubsysItem("FanSpeeds");
			statparam=new StatusParameterItem("EMODFan1", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785615;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("EMODFan2", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785616;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("LaserFan", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785617;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("DriverFan", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785618;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("SystemFan", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785619;
			m_statusParamsForUpd[type]=statparam;
			statclass.SubsysItems.Add(statsub);

			statsub=new StatusSubsysItem("Temperatures");
			statparam=new StatusParameterItem("ALBoardCassetteDriver ", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785620;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("ALBoardArmDriver ", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785621;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("ALBoardDoorDriver ", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785622;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("LaserBoard", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785623;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("DriverBoard", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785624;
			m_statusParamsForUpd[type]=statparam;
			statparam=new StatusParameterItem("PMTBoard", "n/a");
			statsub.ParamItems.Add(statparam);
			type=201785625;
			m_statusParamsForUpd[type]=statparam;
			statclass.SubsysItems.Add(statsub);

			// The class is added once, after it is fully built, so observers see a single Add
			// carrying all five subsystems.
			this.Add(statclass);
			

		}

		/// <summary>
		/// This is a linear search by exact, case-sensitive class name. It returns the first match,
		/// or null when no class has that name. If a class name occurs twice, only the earlier item
		/// is found.
		/// </summary>
		public StatusClassItem this[string name]

		{
			get
			{
				foreach( StatusClassItem sc in this)
				{
					if(sc.ClassName == name)
					{
						return sc;
					}
				}
				return null;
			}
		}

    }
	/// <summary>
	/// A named group of subsystems. The list is created in the constructor and exposed directly, so
	/// callers add to it in place.
	/// </summary>
	public class StatusClassItem
	{
		#region members
		private string m_class;
		private List<StatusSubsysItem> m_subsys;
		#endregion

		#region Constructors
		public StatusClassItem(string cls)
		{
			m_class=cls;
			m_subsys=new List<StatusSubsysItem>();
		}
		#endregion

		#region Public Properties
		public string ClassName
		{
			get
			{
				return m_class;
			}
		}
		public List<StatusSubsysItem> SubsysItems
		{
			get
			{
				return m_subsys;
			}
		}
		#endregion
    }
	/// <summary>
	/// A named group of parameter leaves. Its list is exposed for in-place adds, in the same way as
	/// in StatusClassItem.
	/// </summary>
	public class StatusSubsysItem
	{
		#region members
		private string m_subsystem;
		private List<StatusParameterItem> m_params;
		#endregion

		#region Constructors
		public StatusSubsysItem(string subsys)
		{
			m_subsystem=subsys;
			m_params=new List<StatusParameterItem>();
		}
		#endregion

		#region Properties
		public string SubsysName
		{
			get
			{
				return m_subsystem;
			}
		}
		public List<StatusParameterItem> ParamItems
		{
			get
			{
				return m_params;
			}
		}
		#endregion
    }
	/// <summary>
	/// A display leaf holding a name and a text value. Bindings observe changes through
	/// PropertyChanged.
	/// </summary>
	public class StatusParameterItem : INotifyPropertyChanged,ICloneable
	{
		private string m_name;
		private string m_val;
		public StatusParameterItem(string Name, string Val)
		{
			m_name=Name;
			m_val=Val;
		}
		#region Properties

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name=value;
				OnPropertyChanged("Name");
			}
		}
		public string Value
		{
			get
			{
				return m_val;
			}
			set
			{
				// The event is raised only when the text actually changes. Repeated identical
				// updates therefore cause no refresh, while a change from "n/a" to "Idle" raises
				// it once.
				if(value != m_val)
				{
					m_val=value;
					OnPropertyChanged("Value");
				}
			}
		}

		#endregion
		/// <summary>
		/// Copies the fields directly rather than through the setters, so no PropertyChanged is
		/// raised. A null argument leaves this item unchanged.
		/// </summary>
		public void CopyFrom(StatusParameterItem item)
		{


			if (item != null)
			{
				m_name = item.m_name;
				m_val = item.m_val;
			}
		}
		#region Methods
		private void OnPropertyChanged(string propertyName)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
		#region Interfaces
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// MemberwiseClone makes a shallow copy. The copy shares the name and value strings and
		/// also keeps the same PropertyChanged subscribers as the original.
		/// </summary>
		public object Clone()
		{
		    StatusParameterItem clone = (StatusParameterItem) this.MemberwiseClone();
		    return clone;
		}

		#endregion

	}
}
