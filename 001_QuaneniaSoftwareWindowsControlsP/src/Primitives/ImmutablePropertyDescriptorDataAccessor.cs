using System;
using System.ComponentModel;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Holds read-only information about an object's member.
	/// </summary>
	/// <remarks>This type supports the WPF infrastructure and is not intended to be used directly from your code.</remarks>
	public class ImmutablePropertyDescriptorDataAccessor : PropertyDescriptorDataAccessorBase
	{
		private IPropertyDataAccessor  parent;
		private PropertyDescriptor     propertyDescriptor;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImmutablePropertyDescriptorDataAccessor"/> class.
		/// </summary>
		/// <param name="parent">The parent <see cref="IPropertyDataAccessor"/>.</param>
		/// <param name="propertyDescriptor">A <see cref="PropertyDescriptor"/> that this accessor object represents.</param>
		public ImmutablePropertyDescriptorDataAccessor(IPropertyDataAccessor parent, PropertyDescriptor propertyDescriptor) {
			if (null == parent) throw new ArgumentNullException("parent");
			if (null == propertyDescriptor) throw new ArgumentNullException("propertyDescriptor");

			this.parent = parent;
			this.propertyDescriptor = propertyDescriptor;

			INotifyPropertyChanged propertyChanged = (parent as INotifyPropertyChanged);
			if (null != propertyChanged) propertyChanged.PropertyChanged += new PropertyChangedEventHandler(this.OnParentPropertyChanged);
		}

		private void OnParentPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// A change to the parent's Value means this member's value and modified state may have
			// changed too, so both are raised.
			if ("Value" == e.PropertyName) {
				this.OnIsModifiedChanged();
				this.OnValueChanged();
			}
		}

		/// <summary>
		/// Releases all resources currently used by the object.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Unhooking only while not yet disposed keeps a second Dispose from detaching a
			// handler that is already gone.
			if ((!this.IsDisposed) && (this.parent is INotifyPropertyChanged)) ((INotifyPropertyChanged)this.parent).PropertyChanged -= new PropertyChangedEventHandler(this.OnParentPropertyChanged);

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the <see cref="PropertyDescriptor"/>.
		/// </summary>
		/// <value>The <see cref="PropertyDescriptor"/>.</value>
		public override PropertyDescriptor PropertyDescriptor {
			get { return this.propertyDescriptor; }
		}

		/// <summary>
		/// Gets the object that is the parent.
		/// </summary>
		/// <value>The parent object.</value>
		public override IPropertyDataAccessor Parent {
			get { return parent; }
		}

		/// <summary>
		/// Gets the target for the property.
		/// </summary>
		/// <value>The target for the property.</value>
		public override object Target {
			// The target is read from the parent on every call, so it follows each rebuilt parent
			// instance.
			get { return this.Parent.Value; }
		}

		/// <summary>
		/// Gets or sets the value of the property.
		/// </summary>
		/// <value>The value of the property.</value>
		protected override object ValueInternal {
			get { return this.PropertyDescriptor.GetValue(this.Target); }
			set {
				// Convert, if possible
				object resultValue = value;
				if (null != resultValue) {
					var converter = this.Converter;
					Type destinationType = resultValue.GetType();
					// The incoming value is converted only when this accessor's converter accepts
					// its runtime type; otherwise it is passed on as is.
					if ((null != converter) && (converter.CanConvertFrom(this, destinationType))) resultValue = converter.ConvertFrom(this, null, resultValue);
				}

				// If parent has a type converter, we need to override the value as well as return
				//  an appropriate value to the consumer
				TypeConverter parentConverter = this.Parent.Converter;
				// Without a parent converter the setter stores nothing at all, so the edit is
				// dropped.
				if (null != parentConverter) {
					ITypeDescriptorContext typeDescriptorContext = (this.Parent as ITypeDescriptorContext);

					// Only the parent converter's view of the target's members is used, so the
					// rebuilt value holds exactly the members that converter reports.
					PropertyDescriptorCollection properties = parentConverter.GetProperties(typeDescriptorContext, this.Target);
					System.Collections.IDictionary propertyValues = new System.Collections.Hashtable(properties.Count);
					for(int i=0; i<properties.Count; i++) {
						// The member matching ValueName takes the new value; every other member
						// keeps its current value read from the target, so one edit leaves the
						// rest unchanged.
						if ((null != this.ValueName) && (this.ValueName.Equals(properties[i].Name))) propertyValues[properties[i].Name] = resultValue;
						else propertyValues[properties[i].Name] = properties[i].GetValue(this.Target);
					}
					// The parent value is replaced with a new instance rather than changed in
					// place, which is why an immutable target can still be edited through this
					// accessor.
					this.Parent.Value = parentConverter.CreateInstance(typeDescriptorContext, propertyValues);
				}
			}
		}
	}
}
