using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
	/// <summary>
	/// Scanner workflow manager class.
	/// </summary>
	class WfManager
	{
		#region Constructors
		/// <summary>
		/// Scanner WfManager class constructor.
		/// </summary>
		public WfManager()
		{
		}
		#endregion

		#region Fields
		/// <summary>
		/// The running workflows by name.
		/// </summary>
		private readonly Dictionary<string, ScannerWorkflow> m_Workflows = new Dictionary<string, ScannerWorkflow>();
		#endregion

		#region Methods
		/// <summary>
		/// Registers a started workflow under its (unique) name.
		/// </summary>
		public void Add(ScannerWorkflow wf)
		{
			lock (m_Workflows)
			{
				m_Workflows[wf.Name] = wf;
			}
		}

		public void Remove(string name)
		{
			lock (m_Workflows)
			{
				m_Workflows.Remove(name);
			}
		}

		public bool Contains(string name)
		{
			lock (m_Workflows)
			{
				return m_Workflows.ContainsKey(name);
			}
		}

		/// <summary>
		/// A copy of the registered workflows, safe to walk while workflows end.
		/// </summary>
		public List<ScannerWorkflow> Workflows
		{
			get
			{
				lock (m_Workflows)
				{
					return new List<ScannerWorkflow>(m_Workflows.Values);
				}
			}
		}
		#endregion
	}
}
