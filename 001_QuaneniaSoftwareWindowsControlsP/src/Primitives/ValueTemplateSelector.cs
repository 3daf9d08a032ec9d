using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;
using QuaneniaSoftware.Windows.Media;
namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
    /// <summary>
    /// Implements a <see cref="DataTemplateSelector"/> for selecting templates within a <see cref="PropertyGrid"/> object.
    /// </summary>
    internal class ValueTemplateSelector : DataTemplateSelector
    {
        private PropertyGrid propertyGrid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueTemplateSelector"/> class.
        /// </summary>
        public ValueTemplateSelector(PropertyGrid propertyGrid)
        {
            this.PropertyGrid = propertyGrid;
        }

        /// <summary>Gets or sets the <see cref="PropertyGrid"/> that this selector is acting upon.</summary>
        /// <value>The <see cref="PropertyGrid"/> that this selector is acting upon.</value>
        private PropertyGrid PropertyGrid
        {
            get { return propertyGrid; }
            set { propertyGrid = value; }
        }

		/// <summary>
		/// Selects a <see cref="DataTemplate"/> based on custom logic.
		/// </summary>
		/// <param name="item">The content data.</param>
		/// <param name="container">The parent object.</param>
		/// <returns>A <see cref="DataTemplate"/> or null. The default value is null.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override DataTemplate SelectTemplate(object item, DependencyObject container) {
			// Walks up from the container to the nearest IPropertyDataAccessor; without one there
			// is nothing to pick a template for, so the selector returns null.
			IPropertyDataAccessor propertyDataAccessor = VisualTreeHelperExtended.GetCurrentOrAncestor(container, typeof(IPropertyDataAccessor)) as IPropertyDataAccessor;
			if (null == propertyDataAccessor) return null;

			// Determine which editor to use
			PropertyEditor editor = null;
			// Pick the best matching value editor from the property grid and the built-in editors
			if (null != this.PropertyGrid) {
				string propertyName = propertyDataAccessor.ValueName;
				Type propertyType = propertyDataAccessor.ValueType;
				// Both lists are asked for the best editor for this name and type, and the grid's
				// editor is compared against the built-in one below.
				PropertyEditor propertyGridEditor = this.PropertyGrid.PropertyEditors.GetValueEditor(propertyName, propertyType);
				PropertyEditor builtinEditor = BuiltinEditors.PropertyEditors.GetValueEditor(propertyName, propertyType);
				if ((propertyGridEditor != null) && (null != builtinEditor)) {
					// A lower match order means a closer match, so the grid's editor wins ties
					// with the built-in one.
					int propertyGridEditorMatchOrder = propertyGridEditor.GetMatchOrder(propertyName, propertyType);
					int builtinEditorMatchOrder = builtinEditor.GetMatchOrder(propertyName, propertyType);
					if (propertyGridEditorMatchOrder <= builtinEditorMatchOrder)
						editor = propertyGridEditor;
					else
						editor = builtinEditor;
				}
				else {
					// When only one list found an editor, that one is used; when neither did,
					// editor stays null.
					editor = propertyGridEditor ?? builtinEditor;
				}
			}

			//
			// First try getting the template from the IPropertyDataAccessor directly
			//

			DataTemplate template = propertyDataAccessor.ValueTemplate;
			// Lookup order on the accessor is the explicit template, then its selector, then its
			// resource key; each step runs only while nothing has been found.
			if ((null == template) && (null != propertyDataAccessor.ValueTemplateSelector)) template = propertyDataAccessor.ValueTemplateSelector.SelectTemplate(item, container);
			if ((null == template) && (null != this.PropertyGrid) && (null != propertyDataAccessor.ValueTemplateKey)) template = this.PropertyGrid.FindResource(propertyDataAccessor.ValueTemplateKey) as DataTemplate;

			//
			// If we did not find an IPropertyDataAccessor template, try the editor
			//

			// Try getting the template from the PropertyEditor
			if (null != editor) {
				// Settings on the accessor take precedence over the editor; the editor is
				// consulted in the same order of template, selector, then key.
				if (null == template) template = editor.ValueTemplate;
				if ((null == template) && (null != editor.ValueTemplateSelector)) template = editor.ValueTemplateSelector.SelectTemplate(item, container);
				if ((null == template) && (null != this.PropertyGrid) && (null != editor.ValueTemplateKey)) template = this.PropertyGrid.FindResource(editor.ValueTemplateKey) as DataTemplate;
			}

			// Resort to the default connected to this data type
			if ((null == template) && (null != this.PropertyGrid)) template = this.PropertyGrid.FindResource(BuiltinEditors.DefaultValueTemplateKey) as DataTemplate;

			// Apply the specified styles to the element being presented
			// The styles are added to the resources dictionary of the presenter so they can be found via binding
			FrameworkElement feValue = container as FrameworkElement;
			// Editor styles go into the container's own resources, so bindings in the chosen
			// template can find them by key.
			if ((null != editor) && (null != editor.ValueStyles) && (null != feValue)) {
				foreach (PropertyEditorStyle item2 in editor.ValueStyles)
					feValue.Resources[item2.Key] = item2.Style;
			}

			// Return the template to be used
			return template;
		}
    }
}
