using System.Windows;

namespace QuaneniaSoftware.Windows.Media.Animation
{
	/// <summary>
	/// Provides a base class implementation for deriving custom transition selectors.
	/// </summary>
	public abstract class TransitionSelector : DependencyObject
	{
		/// <summary>
		/// When overridden in a derived class, selects the <see cref="Transition"/> 
		/// to use between two pieces of content.
		/// </summary>
		/// <param name="presenter">The 
		/// <see cref="TransitionPresenter"/>
		/// requesting the selection.</param>
		/// <param name="fromContent">The content to transition from.</param>
		/// <param name="toContent">The content to transition to.</param>
		/// <returns>
		/// The <see cref="Transition"/> to use between two pieces of content.
		/// </returns>
		public virtual Transition SelectTransition(TransitionPresenter presenter, object fromContent, object toContent)
		{
			// The default returns null for any content. A subclass that does not override this
			// method never picks a transition.
			return null;
		}
	}
}
