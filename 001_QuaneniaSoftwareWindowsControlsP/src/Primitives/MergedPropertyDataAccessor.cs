using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Provides access to a property that several selected objects have in common. The description comes from the first of them;
	/// a value set is given to all of them.
	/// </summary>
	public class MergedPropertyDataAccessor : CachedPropertyDataAccessorBase {

		private List<IPropertyDataAccessor> accessors;
		private IPropertyDataAccessor parent;

		/// <summary>
		/// Initializes a new instance of the <see cref="MergedPropertyDataAccessor"/> class.
		/// </summary>
		/// <param name="parent">The parent accessor, or <c>null</c> at the top level.</param>
		/// <param name="accessors">The accessors of the same property on each object; there must be at least one.</param>
		public MergedPropertyDataAccessor(IPropertyDataAccessor parent, IList<IPropertyDataAccessor> accessors) {
			if (null == accessors) throw new ArgumentNullException("accessors");
			if (0 == accessors.Count) throw new ArgumentException("At least one accessor is required.", "accessors");

			this.parent = parent;
			this.accessors = new List<IPropertyDataAccessor>(accessors);
			foreach (IPropertyDataAccessor accessor in this.accessors) {
				INotifyPropertyChanged propertyChanged = accessor as INotifyPropertyChanged;
				if (null != propertyChanged)
					propertyChanged.PropertyChanged += new PropertyChangedEventHandler(this.OnAccessorPropertyChanged);
			}
		}

		/// <summary>
		/// Passes the changes of the merged accessors on.
		/// </summary>
		private void OnAccessorPropertyChanged(object sender, PropertyChangedEventArgs e) {
			this.OnPropertyChanged(e.PropertyName);
		}

		/// <summary>
		/// Releases all resources currently used by the object.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (!this.IsDisposed) {
				foreach (IPropertyDataAccessor accessor in this.accessors) {
					INotifyPropertyChanged propertyChanged = accessor as INotifyPropertyChanged;
					if (null != propertyChanged)
						propertyChanged.PropertyChanged -= new PropertyChangedEventHandler(this.OnAccessorPropertyChanged);
					if ((disposing) && (accessor is IDisposable))
						((IDisposable)accessor).Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private IPropertyDataAccessor First {
			get { return this.accessors[0]; }
		}

		/// <summary>Gets a value indicating whether any of the merged properties can be reset.</summary>
		public override bool CanReset {
			get { return this.accessors.Exists(accessor => accessor.CanReset); }
		}

		/// <summary>Gets the parent accessor.</summary>
		public override IPropertyDataAccessor Parent {
			get { return this.parent; }
		}

		/// <summary>Resets every merged property that can be reset.</summary>
		public override void Reset() {
			foreach (IPropertyDataAccessor accessor in this.accessors) {
				if (accessor.CanReset)
					accessor.Reset();
			}
			this.OnCanResetChanged();
			this.OnIsModifiedChanged();
			this.OnValueChanged();
		}

		/// <summary>Gets the values of all merged properties.</summary>
		public override object[] Values {
			get { return this.accessors.ConvertAll(accessor => accessor.Value).ToArray(); }
		}

		/// <summary>Gets the category for the property.</summary>
		protected override string CategoryInternal {
			get { return this.First.Category; }
		}

		/// <summary>Gets the type converter for the property.</summary>
		protected override TypeConverter ConverterInternal {
			get { return this.First.Converter; }
		}

		/// <summary>Gets the description for the property.</summary>
		protected override string DescriptionInternal {
			get { return this.First.Description; }
		}

		/// <summary>Gets the display name for the property.</summary>
		protected override string DisplayNameInternal {
			get { return this.First.DisplayName; }
		}

		/// <summary>Gets a value indicating whether the property is limited to the standard values.</summary>
		protected override bool IsLimitedToStandardValuesInternal {
			get { return this.First.IsLimitedToStandardValues; }
		}

		/// <summary>Gets a value indicating whether the property is mergable.</summary>
		protected override bool IsMergableInternal {
			get { return true; }
		}

		/// <summary>Gets a value indicating whether any of the merged properties is modified.</summary>
		protected override bool IsModifiedInternal {
			get { return this.accessors.Exists(accessor => accessor.IsModified); }
		}

		/// <summary>Gets a value indicating whether any of the merged properties is read-only.</summary>
		protected override bool IsReadOnlyInternal {
			get { return this.accessors.Exists(accessor => accessor.IsReadOnly); }
		}

		/// <summary>Gets a template that is associated with the name block.</summary>
		protected override DataTemplate NameTemplateInternal {
			get { return this.First.NameTemplate; }
		}

		/// <summary>Gets the key that references a template that is associated with the name block.</summary>
		protected override object NameTemplateKeyInternal {
			get { return this.First.NameTemplateKey; }
		}

		/// <summary>Gets a template selector that selects a template that is associated with the name block.</summary>
		protected override DataTemplateSelector NameTemplateSelectorInternal {
			get { return this.First.NameTemplateSelector; }
		}

		/// <summary>Gets the standard values for the property.</summary>
		protected override IEnumerable StandardValuesInternal {
			get { return this.First.StandardValues; }
		}

		/// <summary>
		/// Gets the common value of the merged properties, or <c>null</c> when they differ; setting it sets all of them.
		/// </summary>
		protected override object ValueInternal {
			get {
				object value = this.First.Value;
				foreach (IPropertyDataAccessor accessor in this.accessors) {
					if (!object.Equals(value, accessor.Value))
						return null;
				}
				return value;
			}
			set {
				foreach (IPropertyDataAccessor accessor in this.accessors)
					accessor.Value = value;
			}
		}

		/// <summary>Gets the name of the primary value.</summary>
		protected override string ValueNameInternal {
			get { return this.First.ValueName; }
		}

		/// <summary>Gets a template that is associated with the value block.</summary>
		protected override DataTemplate ValueTemplateInternal {
			get { return this.First.ValueTemplate; }
		}

		/// <summary>Gets the key that references a template that is associated with the value block.</summary>
		protected override object ValueTemplateKeyInternal {
			get { return this.First.ValueTemplateKey; }
		}

		/// <summary>Gets a template selector that selects a template that is associated with the value block.</summary>
		protected override DataTemplateSelector ValueTemplateSelectorInternal {
			get { return this.First.ValueTemplateSelector; }
		}

		/// <summary>Gets the type of value.</summary>
		protected override Type ValueTypeInternal {
			get { return this.First.ValueType; }
		}
	}
}
