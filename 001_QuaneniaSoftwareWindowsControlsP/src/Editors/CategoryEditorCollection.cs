using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors
{
	/// <summary>
	/// Represents a strongly typed collection of <see cref="CategoryEditor"/> objects.
	/// </summary>
	public class CategoryEditorCollection : DeferrableObservableCollection<CategoryEditor>
	{
	}
}
