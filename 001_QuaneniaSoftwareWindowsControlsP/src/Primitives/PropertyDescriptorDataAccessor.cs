using System;
using System.ComponentModel;
using System.Globalization;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Provides access to a property of an object through its <see cref="PropertyDescriptor"/>.
	/// </summary>
	public class PropertyDescriptorDataAccessor : PropertyDescriptorDataAccessorBase
	{
		private IPropertyDataAccessor parent;
		private PropertyDescriptor propertyDescriptor;
		private object target;
		/// <summary>
		/// Kept so that the same delegate can be removed from the descriptor on dispose.
		/// </summary>
		private EventHandler targetValueChangedHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyDescriptorDataAccessor"/> class.
		/// </summary>
		/// <param name="parent">The accessor of the property whose value is <paramref name="target"/>, or <c>null</c> at the top level.</param>
		/// <param name="target">The object whose property is accessed.</param>
		/// <param name="propertyDescriptor">The <see cref="PropertyDescriptor"/> of the property.</param>
		public PropertyDescriptorDataAccessor(IPropertyDataAccessor parent, object target, PropertyDescriptor propertyDescriptor) {
			if (null == target) throw new ArgumentNullException("target");
			if (null == propertyDescriptor) throw new ArgumentNullException("propertyDescriptor");

			this.parent = parent;
			this.target = target;
			this.propertyDescriptor = propertyDescriptor;

			// Changes made to the target outside the grid are shown as they happen
			this.targetValueChangedHandler = new EventHandler(this.OnTargetValueChanged);
			this.propertyDescriptor.AddValueChanged(this.target, this.targetValueChangedHandler);
		}

		private void OnTargetValueChanged(object sender, EventArgs e) {
			this.OnCanResetChanged();
			this.OnIsModifiedChanged();
			this.OnValueChanged();
		}

		/// <summary>
		/// Releases all resources currently used by the object.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (!this.IsDisposed)
				this.propertyDescriptor.RemoveValueChanged(this.target, this.targetValueChangedHandler);

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the accessor of the property whose value holds this property.
		/// </summary>
		public override IPropertyDataAccessor Parent {
			get { return this.parent; }
		}

		/// <summary>
		/// Gets the <see cref="PropertyDescriptor"/>.
		/// </summary>
		public override PropertyDescriptor PropertyDescriptor {
			get { return this.propertyDescriptor; }
		}

		/// <summary>
		/// Gets the object whose property is accessed.
		/// </summary>
		public override object Target {
			get { return this.target; }
		}

		/// <summary>
		/// Gets or sets the value of the property. A value of another type is converted by the property's converter when it can be.
		/// </summary>
		protected override object ValueInternal {
			get { return this.PropertyDescriptor.GetValue(this.Target); }
			set {
				object resultValue = value;
				if ((null != resultValue) && (!this.PropertyDescriptor.PropertyType.IsInstanceOfType(resultValue))) {
					TypeConverter converter = this.Converter;
					if ((null != converter) && (converter.CanConvertFrom(this, resultValue.GetType())))
						resultValue = converter.ConvertFrom(this, CultureInfo.CurrentCulture, resultValue);
				}
				this.PropertyDescriptor.SetValue(this.Target, resultValue);
			}
		}
	}
}
