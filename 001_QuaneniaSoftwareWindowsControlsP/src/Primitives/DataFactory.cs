using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents an abstract data factory base class.
	/// </summary>
	public abstract class DataFactory : IDataFactory {

		/// <summary>
		/// Returns data accessors for the specified values.
		/// </summary>
		/// <param name="values">Values to discover the accessors of.</param>
		/// <param name="options">Options to instruct the factory implementation.</param>
		/// <returns>A set of data accessors to represent the specified values.</returns>
		public virtual IList<IDataAccessor> GetDataAccessors(Object[] values, DataFactoryOptions options) {
			// Collects the properties of all values, appends options.Properties, and then groups
			// them by category when categorization is on.
			IList<IPropertyDataAccessor> properties = this.GetProperties(values, options);
			// When properties were discovered, the custom properties are added to that same list,
			// so GetProperties must return a writable list. When none were found,
			// options.Properties is used as is and may be null.
			if ((properties == null) || (properties.Count == 0))
				properties = options.Properties;
			else if (options.Properties != null)
				// Append any custom properties after all of the possibly merged properties
				foreach (IPropertyDataAccessor property in options.Properties)
					properties.Add(property);

			List<IDataAccessor> accessors;
			// Empty input yields null, not an empty list.
			if ((properties == null) || (properties.Count == 0))
				return null;
			else {
				// Filter out categories
				accessors = new List<IDataAccessor>(properties.Count);

				// Create a table where each key refers to a category
				Dictionary<String, CategoryEntry> categoryEntries = null;

				foreach (IPropertyDataAccessor property in properties) {
					if (options.IsCategorized) {
						if (categoryEntries == null)
							categoryEntries = new Dictionary<String, CategoryEntry>();

						// A null category counts as "Misc", and "Misc" is renamed to
						// MiscCategoryTitle. If that title is null, the property goes to the top
						// level uncategorized.
						String category = property.Category ?? "Misc";
						if ("Misc" == category)
							category = options.MiscCategoryTitle;

						if (category != null) {
							// Get the current category
							CategoryEntry categoryEntry = null;
							// A category is built when its first property arrives, and its
							// matching category editors are attached only then, once per category
							// title.
							if (!categoryEntries.TryGetValue(category, out categoryEntry)) {
								// Create new category
								ICategoryDataAccessor categoryDataAccessor = new CategoryDataAccessor(category);
								categoryEntry = new CategoryEntry(categoryDataAccessor);
								categoryEntries.Add(category, categoryEntry);

								if (options.CategoryEditors != null) {
									// Add the matching category editors as well
									foreach (Editors.CategoryEditor categoryEditor in options.CategoryEditors) {
										// An editor declared for "Misc" also matches the renamed
										// misc category. With MiscCategoryTitle "General", a
										// property with no category lands in "General" and a
										// "Misc" editor is attached there.
										if ((categoryEditor.Category == category) || ((categoryEditor.Category == "Misc") && (category == options.MiscCategoryTitle))) {
											CategoryEditorDataAccessor categoryEditorDataAccessor = CategoryEditorDataAccessor.FromCategoryEditor(categoryEditor);
											categoryDataAccessor.Accessors.Add(categoryEditorDataAccessor);
											categoryEntry.Editors.Add(new CategoryEditorEntry(categoryEditor, categoryEditorDataAccessor));
										}
									}
								}
							}
							categoryEntry.AddItem(property);
						}
						else
							accessors.Add(property);
					}
					else
						accessors.Add(property);
				}

				// Category items are appended after every uncategorized property.
				if (categoryEntries != null) {
					foreach (CategoryEntry categoryEntry in categoryEntries.Values) {
						if (categoryEntry.Item.Accessors.Count > 0)
							accessors.Add(categoryEntry.Item);
					}
				}

				return accessors;
			}
		}

		/// <summary>
		/// Returns property definitions for the specified values.
		/// </summary>
		/// <param name="values">Values to discover the properties of.</param>
		/// <param name="options">Options to instruct the factory implementation.</param>
		/// <returns>A set of property definitions to represent the specified values.</returns>
		public virtual IList<IPropertyDataAccessor> GetProperties(Object[] values, DataFactoryOptions options) {
			// Null or empty input gives null. A single value skips merging, so its IsMergable
			// flags are ignored.
			if ((values == null) || (values.Length == 0))
				return null;
			else if (values.Length == 1) {
				if (DataFactory.IsFrozenObject(values[0]))
					return null;
				return this.GetProperties(values[0], options);
			}
			else {
				// Create a table where each key refers to a property accessor defined by value name and value type
				Dictionary<IPropertyDataAccessor, List<IPropertyDataAccessor>> propertyEntryTable = new Dictionary<IPropertyDataAccessor, List<IPropertyDataAccessor>>(new PropertyDataAccessorEqualityComparer());

				// Iterate through values, building entries for accessors that match previous accessors and mark those as mergable
				foreach (Object target in values) {
					// One frozen value in the selection yields null for the whole selection.
					if (DataFactory.IsFrozenObject(target))
						return null;

					IList<IPropertyDataAccessor> accessors = this.GetProperties(target, options);
					if ((accessors == null) || (accessors.Count == 0))
						continue;

					foreach (IPropertyDataAccessor accessor in accessors) {
						if ((accessor == null) || (!accessor.IsMergable))
							continue;

						List<IPropertyDataAccessor> propertyEntries = null;
						// Accessors from different values share an entry when ValueName and
						// ValueType match, regardless of which object they came from.
						if (!propertyEntryTable.TryGetValue(accessor, out propertyEntries)) {
							propertyEntries = new List<IPropertyDataAccessor>(values.Length);
							propertyEntryTable.Add(accessor, propertyEntries);
						}
						propertyEntries.Add(accessor);
					}
				}

				// Iterate over the entries and for those that match the full target count, create merged accessors
				List<IPropertyDataAccessor> result = new List<IPropertyDataAccessor>(propertyEntryTable.Count);
				foreach (KeyValuePair<IPropertyDataAccessor, List<IPropertyDataAccessor>> kvp in propertyEntryTable) {
					// Only properties found on every value survive. With three values, a Double
					// "Width" present on two of them has two entries and is dropped. A value with
					// no properties therefore produces an empty list rather than null.
					if (kvp.Value.Count == values.Length)
						result.Add(new MergedPropertyDataAccessor(options.ParentAccessor as IPropertyDataAccessor, kvp.Value));
				}

				return result;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the specified target is a frozen object.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		///   <see langword="true"/> if the specified target is a frozen object; otherwise, <see langword="false"/>.
		/// </returns>
		protected static Boolean IsFrozenObject(Object value) {
			// Non-Freezable values are never treated as frozen.
			Freezable freezable = value as Freezable;
			if (freezable != null) {
				// IsFrozen is read on the freezable's own dispatcher thread when called from
				// another thread, and the call blocks until done. A frozen Freezable has no
				// dispatcher and is read directly.
				Converter<Freezable, Boolean> freezableIsFrozen = delegate(Freezable freezable2) { return freezable2.IsFrozen; };

				// If there is a dispatcher and it is not currently having access 
				if ((freezable.Dispatcher != null) && !freezable.Dispatcher.CheckAccess())
					return (Boolean)freezable.Dispatcher.Invoke(DispatcherPriority.Normal, freezableIsFrozen, freezable);
				else
					return freezableIsFrozen(freezable);
			}

			return false;

		}

		/// <summary>
		/// Returns property definitions for the specified value.
		/// </summary>
		/// <param name="value">The value to discover the properties of.</param>
		/// <param name="options">Options to instruct the factory implementation.</param>
		/// <returns>A set of property definitions to represent the specified value.</returns>
		protected abstract IList<IPropertyDataAccessor> GetProperties(Object value, DataFactoryOptions options);

		/// <summary>
		/// Represents the equality comparer for property accessors.
		/// </summary>
		private class PropertyDataAccessorEqualityComparer : IEqualityComparer<IPropertyDataAccessor> {

			/// <summary>
			/// Determines whether the specified objects are equal.
			/// </summary>
			/// <param name="x">The first object to compare.</param>
			/// <param name="y">The second object to compare.</param>
			/// <returns>
			/// <see langword="true"/> if the specified objects are equal; otherwise, <see langword="false"/>.
			/// </returns>
			public Boolean Equals(IPropertyDataAccessor x, IPropertyDataAccessor y) {
				// Equality uses only the name and the value type, which lets properties of
				// different objects line up for merging.
				if ((x == null) && (y == null))
					return true;
				else if ((x == null) || (y == null))
					return false;
				else
					return (x.ValueName == y.ValueName) && (x.ValueType == y.ValueType);
			}

			/// <summary>
			/// Returns a hash code for the specified object.
			/// </summary>
			/// <param name="obj">The <see cref="Object"/> for which a hash code is to be returned.</param>
			/// <returns>A hash code for the specified object.</returns>
			public Int32 GetHashCode(IPropertyDataAccessor obj) {
				if (obj == null)
					throw new ArgumentNullException("obj");

				String valueName = obj.ValueName;
				Type valueType = obj.ValueType;
				// Null parts fall back to the remaining part's hash, so the hash stays consistent
				// with Equals.
				if ((valueName == null) && (valueType == null)) return 0;
				if (valueName == null) return valueType.GetHashCode();
				if (valueType == null) return valueName.GetHashCode();

				// Addition binds tighter than XOR, so this is (name hash × 33) ^ type hash,
				// wrapping on overflow. A name hash of 2 gives 66 ^ type hash.
				return (valueName.GetHashCode() << 5) + valueName.GetHashCode() ^ valueType.GetHashCode();
			}
		}

		/// <summary>
		/// Represents a category editor definition and accessor Entry.
		/// </summary>
		private class CategoryEditorEntry {

			/// <summary>
			/// Initializes a new instance of the <see cref="CategoryEditorEntry"/> class.
			/// </summary>
			/// <param name="editor">The category editor.</param>
			/// <param name="dataAccessor">The category editor data accessor.</param>
			public CategoryEditorEntry(Editors.CategoryEditor editor, ICategoryEditorDataAccessor dataAccessor) {
				this.DataAccessor = dataAccessor;
				this.Editor = editor;
			}

			/// <summary>
			/// Gets or sets the data accessor.
			/// </summary>
			/// <value>The data accessor.</value>
			public ICategoryEditorDataAccessor DataAccessor { get; private set; }

			/// <summary>
			/// Gets the editor.
			/// </summary>
			/// <value>The editor.</value>
			public Editors.CategoryEditor Editor { get; private set; }
		}

		/// <summary>
		/// Represents a category definition and item Entry.
		/// </summary>
		private class CategoryEntry {

			private List<CategoryEditorEntry> editors;

			/// <summary>
			/// Initializes a new instance of the <see cref="CategoryEntry"/> class.
			/// </summary>
			/// <param name="item">The item.</param>
			public CategoryEntry(ICategoryDataAccessor item) {
				this.Item = item;
			}

			/// <summary>
			/// Adds the specified item.
			/// </summary>
			/// <param name="item">The item.</param>
			public void AddItem(IPropertyDataAccessor item) {
				// A property goes to the first editor that consumes it, in the order the editors
				// were attached. Unclaimed properties become direct children of the category.
				foreach (CategoryEditorEntry categoryEditorEntry in this.Editors) {
					if (categoryEditorEntry.Editor.ConsumesProperty(item)) {
						categoryEditorEntry.DataAccessor.Properties.Add(item);
						return;
					}
				}
				// A matching category editor could not be found, so just add it to the category item's accessors
				this.Item.Accessors.Add(item);
			}

			/// <summary>
			/// Gets the editors.
			/// </summary>
			/// <value>The editors.</value>
			public List<CategoryEditorEntry> Editors {
				// The editor list is created on first use.
				get {
					if (this.editors == null)
						this.editors = new List<CategoryEditorEntry>();
					return this.editors;
				}
			}

			/// <summary>
			/// Gets or sets the item.
			/// </summary>
			/// <value>The item.</value>
			public ICategoryDataAccessor Item { get; private set; }
		}
	}
}
