using System;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors {
	/// <summary>Represents a set of <see cref="PropertyEditor"/> objects.</summary>
	public class PropertyEditorCollection : QuaneniaSoftware.Windows.DeferrableObservableCollection<PropertyEditor> {
		
		/// <summary>Initializes a new instance of the <see cref="PropertyEditorCollection"/> class.</summary>
		public PropertyEditorCollection() {
		}
		
		/// <summary>Removes all objects from the specified collection that match the names and/or types.</summary>
		/// <param name="name">The name to match, or null for all names.</param>
		/// <param name="type">The type to match, or null for all types.</param>
		private void RemoveInternal(string name, Type type) {

			// Cycle through each object starting from the back of the collection as items are removed
			// Must go through the entire collection since sorting may not be setup and objects are not
			// necessarily in the correct order
			for (int index = this.Count - 1; index >= 0; index--) {
				// Going from the last index down keeps the earlier indexes valid after each
				// RemoveAt.
				PropertyEditor propertyEditor = this[index];
				if (propertyEditor == null) continue;

				// A null name or type acts as a wildcard, so passing both as null removes every
				// editor that is not null.
				if (((name == null) || (propertyEditor.PropertyName == name)) && ((type == null) || (propertyEditor.PropertyType == type))) this.RemoveAt(index);
			}
		}

		/// <summary>
		/// Gets a <see cref="PropertyEditor"/> with a matching specified name and/or type.
		/// </summary>
		/// <param name="name">The name to match, or null for all names.</param>
		/// <param name="type">The type to match, or null for all types.</param>
		/// <returns>
		/// A <see cref="PropertyEditor"/> with a matching specified name and/or type.
		/// </returns>
		public PropertyEditor GetNameEditor(string name, Type type) {

			// Store the editor with the best match
			PropertyEditor result = null;
			// int.MaxValue marks an editor that does not match; such editors are never chosen.
			int matchOrder = int.MaxValue;

			foreach (PropertyEditor propertyEditor in this) {
				// Only editors that define a name template, key or selector are candidates.
				if ((propertyEditor != null) && ((propertyEditor.NameTemplate != null) || (propertyEditor.NameTemplateKey != null) || (propertyEditor.NameTemplateSelector != null))) {
					int newMatchOrder = propertyEditor.GetMatchOrder(name, type);
					// Using <= lets a later editor that scores equally replace an earlier one, so
					// on a tie the last one in the list wins.
					if ((newMatchOrder <= matchOrder) && (newMatchOrder < int.MaxValue)) {
						matchOrder = newMatchOrder;
						result = propertyEditor;
					}
				}
			}
			// Returns null when no candidate matched.
			return result;
		}

		/// <summary>
		/// Gets a <see cref="PropertyEditor"/> with a matching specified name and/or type.
		/// </summary>
		/// <param name="name">The name to match, or null for all names.</param>
		/// <param name="type">The type to match, or null for all types.</param>
		/// <returns>
		/// A <see cref="PropertyEditor"/> with a matching specified name and/or type.
		/// </returns>
		public PropertyEditor GetValueEditor(string name, Type type) {

			// Store the editor with the best match
			PropertyEditor result = null;
			int matchOrder = int.MaxValue;

			foreach (PropertyEditor propertyEditor in this) {
				// Only editors that define a value template, key or selector are candidates.
				if ((propertyEditor != null) && ((propertyEditor.ValueTemplate != null) || (propertyEditor.ValueTemplateKey != null) || (propertyEditor.ValueTemplateSelector != null))) {
					int newMatchOrder = propertyEditor.GetMatchOrder(name, type);
					// Using <= lets a later editor that scores equally replace an earlier one, so
					// on a tie the last one in the list wins. For example, scores of 3, 1 and 1
					// select the third editor.
					if ((newMatchOrder <= matchOrder) && (newMatchOrder < int.MaxValue)) {
						matchOrder = newMatchOrder;
						result = propertyEditor;
					}
				}
			}
			// Returns null when no candidate matched; the selector then falls back to the built-in
			// editors.
			return result;
		}

		/// <summary>Removes all occurrences of the specified name.</summary>
		/// <param name="name">The name to match.</param>
		public void Remove(string name) {
			// Null is rejected here because RemoveInternal would treat it as a wildcard and remove
			// far more than one name.
			if (null == name) throw new ArgumentNullException("name");

			this.RemoveInternal(name, null);
		}

		/// <summary>Removes all occurrences of the specified type.</summary>
		/// <param name="type">The type to match.</param>
		public void Remove(Type type) {
			// Null is rejected here because RemoveInternal would treat it as a wildcard and remove
			// far more than one type.
			if (null == type) throw new ArgumentNullException("type");

			this.RemoveInternal(null, type);
		}

		/// <summary>Removes all occurrences of the specified name and type.</summary>
		/// <param name="name">The name to match.</param>
		/// <param name="type">The type to match.</param>
		public void Remove(string name, Type type) {
			// Both arguments are required, so this overload removes only editors that match on
			// name and type together.
			if (null == name) throw new ArgumentNullException("name");
			if (null == type) throw new ArgumentNullException("type");

			this.RemoveInternal(name, type);
		}
	}

}
