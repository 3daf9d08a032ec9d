using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents the ability to access data for a category editor.
	/// </summary>
	/// <remarks>A category editor defines how a set of properties will be edited and its data represented.</remarks>
	public interface ICategoryEditorDataAccessor : IDataAccessor {

		/// <summary>
		/// Gets a <see cref="DataTemplate"/> used to edit the values.
		/// </summary>
		/// <value>A <see cref="DataTemplate"/> used to edit the values.</value>
		/// <remarks>The <see cref="Properties"/> should be data-bound to this editor's <see cref="DataPresenter.Content"/>.</remarks>
		DataTemplate EditorTemplate { get; }

		/// <summary>
		/// Gets the key of a system <see cref="DataTemplate"/> used to edit the values.
		/// </summary>
		/// <value>The key of a system <see cref="DataTemplate"/> used to edit the values.</value>
		/// <remarks>
		/// <para>An editor template can be retrieved as a system resource using the <c>Key</c> 
		/// value.</para>
		/// <para>If the <c>Key</c> is seen as not referring to a valid resource in the 
		/// <see cref="PropertyGridThemeResourceDictionary"/>, it's assumed to refer to a system 
		/// resource.</para>
		/// <para>The <c>Key</c> must be of an appropriate <see cref="Type"/> to be used as a 
		/// system resource key.</para>
		/// <para>This value will be ignored if an <see cref="EditorTemplate"/> is specified.</para>
		/// </remarks>
		object EditorTemplateKey { get; }

		/// <summary>
		/// Gets a collection of property data accessor objects.
		/// </summary>
		/// <value>A collection of property data accessor objects.</value>
		PropertyDataAccessorCollection Properties { get; }

	}
}
