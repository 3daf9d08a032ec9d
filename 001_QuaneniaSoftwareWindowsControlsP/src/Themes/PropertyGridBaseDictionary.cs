namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes
{
	/// <summary>
	/// Represents a base resource dictionary for PropertyGrid resources.
	/// </summary>
	public abstract class PropertyGridBaseDictionary : QuaneniaSoftware.Windows.Themes.ThemedResourceDictionary
	{
		/// <summary>
		/// Identifies the <see cref="Group"/> property.
		/// </summary>
		public const string GroupName = "PropertyGrid";

		/// <summary>
		/// Gets the group name to which the resource dictionary belongs.
		/// </summary>
		/// <value>
		/// The group name to which the resource dictionary belongs.
		/// </value>
		public override string Group
		{
			get
			{
				// Every derived dictionary reports the same "PropertyGrid" group unless it
				// overrides Group again.
				return GroupName;
			}
		}
	}
}
