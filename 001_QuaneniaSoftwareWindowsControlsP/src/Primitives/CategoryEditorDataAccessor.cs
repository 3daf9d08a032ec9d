using System;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Provides data access for a <see cref="CategoryEditor"/>.
	/// </summary>
	public class CategoryEditorDataAccessor : ICategoryEditorDataAccessor, IDataAccessor
	{
		/// <summary>
		/// Name and description are fixed at construction, while the template, template key and
		/// property list may change afterwards.
		/// </summary>
		private string description;
		private string displayName;
		private PropertyDataAccessorCollection properties;
		private DataTemplate editorTemplate;
		private object editorTemplateKey;

		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryEditorDataAccessor"/> class.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="description">The description.</param>
		public CategoryEditorDataAccessor(string displayName, string description)
		{
			this.displayName = displayName;
			this.description = description;
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get
			{
				return this.description;
			}
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
		}

		/// <summary>
		/// Gets the sorting importance for this accessor.
		/// </summary>
		/// <value>A <see cref="PropertyGridSortImportance"/> enumeration value.</value>
		public PropertyGridSortImportance SortImportance
		{
			// Every category editor accessor reports the same rank, so sorting does not
			// distinguish between them by importance.
			get { return PropertyGridSortImportance.CategoryEditor; }
		}

		/// <summary>
		/// Gets or sets the editor <see cref="DataTemplate"/>.
		/// </summary>
		/// <value>A <see cref="DataTemplate"/> or <c>null</c>.</value>
		public DataTemplate EditorTemplate
		{
			get { return this.editorTemplate; }
			set { this.editorTemplate = value; }
		}

		/// <summary>
		/// Gets or sets the editor template key.
		/// </summary>
		/// <value>An <see cref="Object"/> or <c>null</c>.</value>
		public object EditorTemplateKey
		{
			get { return this.editorTemplateKey; }
			set { this.editorTemplateKey = value; }
		}

		/// <summary>
		/// Gets the <see cref="PropertyDataAccessorCollection"/>.  
		/// </summary>
		/// <value>A <see cref="PropertyDataAccessorCollection"/>.</value>
		public PropertyDataAccessorCollection Properties
		{
			get
			{
				// Created on first access, so an accessor whose properties are never read
				// allocates no collection; reading this never returns null.
				if (this.properties == null)
					this.properties = new PropertyDataAccessorCollection(); 
				return this.properties;
			}
		}


		/// <summary>
		/// Converts a <see cref="CategoryEditor"/> to an accessor.
		/// </summary>
		public static CategoryEditorDataAccessor FromCategoryEditor(CategoryEditor editor)
		{
			// Only the name, description, template and key are copied; the properties list starts
			// empty and must be filled separately. A null editor throws a NullReferenceException
			// here.
			return new CategoryEditorDataAccessor(editor.DisplayName, editor.Description) { EditorTemplate = editor.EditorTemplate, EditorTemplateKey = editor.EditorTemplateKey };
		}
	}
}
