/*
 * A settable container, instance and property descriptor are exposed as an ITypeDescriptorContext,
 * which offers no services and rejects change notifications.
 */
using System;
using System.ComponentModel;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	internal sealed class CustomTypeDescriptorContext : ITypeDescriptorContext {

		private IContainer container;
		private Object objectInstance;
		private PropertyDescriptor propertyDescriptor;

		/// <summary>
		/// Every service type yields null, so callers asking this context for services get nothing.
		/// </summary>
		Object IServiceProvider.GetService(Type serviceType) {
			return null;
		}

		public IContainer Container {
			get { return this.container; }
			set { this.container = value; }
		}

		public Object Instance {
			get { return this.objectInstance; }
			set { this.objectInstance = value; }
		}

		/// <summary>
		/// Both change notifications throw NotSupportedException, so any caller that raises them
		/// through this context fails.
		/// </summary>
		void ITypeDescriptorContext.OnComponentChanged() {
			throw new NotSupportedException();
		}

		Boolean ITypeDescriptorContext.OnComponentChanging() { 
			throw new NotSupportedException();
		}

		public PropertyDescriptor PropertyDescriptor {
			get { return this.propertyDescriptor; }
			set { this.propertyDescriptor = value; }
		}

	}
}
