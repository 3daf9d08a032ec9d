namespace QuaneniaSoftware.Windows.Media.Animation
{
	/// <summary>
	/// Selects a <see cref="Transition"/> by calling a delegate.
	/// </summary>
	public class DelegateTransitionSelector : TransitionSelector
	{
		/// <summary>
		/// This may be null, which the parameterless constructor gives. Callers then get null from
		/// SelectTransition.
		/// </summary>
		private SelectTransitionCallback callback;	

		/// <summary>
		/// Initializes a new instance of the DelegateTransitionSelector class.
		/// </summary>
		public DelegateTransitionSelector()
			: this(null)
		{ }

		/// <summary>
		/// Initializes a new instance of the DelegateTransitionSelector class.
		/// </summary>
		/// <param name="callback">The 
		/// <see cref="SelectTransitionCallback"/>
		/// delegate to use.</param>
		public DelegateTransitionSelector(SelectTransitionCallback callback)
		{
			// The value goes through the property, so the constructor and later assignment store
			// it the same way.
			this.Callback = callback;
		}

		/// <summary>
		/// Selects the <see cref="Transition"/> 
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
		public override Transition SelectTransition(TransitionPresenter presenter, object fromContent, object toContent)
		{
			// The callback's result is returned as-is, null included, with no check on the
			// returned Transition.
			if (null != this.Callback)
				return this.Callback(presenter, fromContent, toContent);

			// With no callback, this matches the base class result.
			return null;
		}

		/// <summary>
		/// Gets or sets the 
		/// <see cref="SelectTransitionCallback"/>
		/// delegate to call when selecting a <see cref="Transition"/>.
		/// </summary>
		/// <value>The <see cref="SelectTransitionCallback"/> delegate to call when selecting a 
		/// <see cref="Transition"/>; the default value is a null reference (<b>Nothing</b> in Visual 
		/// Basic).</value>
		public SelectTransitionCallback Callback
		{
			get { return this.callback; }
			set { this.callback = value; }
		}
	}
}
