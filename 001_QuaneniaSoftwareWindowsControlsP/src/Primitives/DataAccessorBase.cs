using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a base class to provide access to a property.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	public abstract class DataAccessorBase : IDataAccessor, IDisposable, INotifyPropertyChanged {

		/// <summary>
		/// This is the backing delegate for the explicit PropertyChanged accessors.
		/// </summary>
		private PropertyChangedEventHandler propertyChangedEvent;
		private Boolean isDisposed;

		#region IDataAccessor Interface Implementation

		/// <summary>
		/// Gets a description for the accessor.
		/// </summary>
		/// <value>The description for the accessor.</value>
		public abstract string Description { get; }

		/// <summary>
		/// Gets a display name for the accessor.
		/// </summary>
		/// <value>The display name for the accessor.</value>
		public abstract string DisplayName { get; }

		/// <summary>
		/// Gets a value indicating how to sort the item to which the accessor refers.
		/// </summary>
		/// <value>A <see cref="PropertyGridSortImportance" /> value indicating how to sort the item.</value>
		public abstract PropertyGridSortImportance SortImportance { get; }

		#endregion

		#region Events

		/// <summary>
		/// Occurs when a value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged {
			// Synchronized locks this instance during add and remove, so concurrent subscriptions
			// do not overwrite each other's combined delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { this.propertyChangedEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { this.propertyChangedEvent -= value; }
		}

		#endregion

		#region Constructors/Destructor

		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting resources.
		/// </summary>
		~DataAccessorBase() {
			// The finalizer passes false. Overrides must not touch other managed objects on that
			// path, since they may already be finalized.
			Dispose(false);
		}

		/// <summary>
		/// Performs tasks necessary to dispose of resources.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			// After an explicit dispose the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting resources.
		/// </summary>
		/// <param name="disposing"><see langword="true" /> if the Dispose method was explicitly called; otherwise, <see langword="false" />.</param>
		protected virtual void Dispose(Boolean disposing) {
			// Overrides must call the base so IsDisposed gets set. The flag is set on both paths,
			// and setting it again on a repeat call is harmless here.
			IsDisposed = true;
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">The name of the changed property.</param>
		protected void OnPropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			// The delegate is copied to a local, so a handler removed on another thread between
			// the check and the call cannot cause a null invocation.
			PropertyChangedEventHandler eventHandler = propertyChangedEvent;
			if (null != eventHandler)
				eventHandler(this, e);
		}

		/// <summary>
		/// Gets a value indicating whether the instance is disposed.
		/// </summary>
		/// <value><see langword="true" /> if the instance is disposed; otherwise <see langword="false" />.</value>
		protected Boolean IsDisposed {
			get { return isDisposed; }
			private set { isDisposed = value; }
		}

		#endregion

	}

}
