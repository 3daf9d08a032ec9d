using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace QuaneniaSoftware.Windows.Media.Animation {
	/// <summary>
	/// Presents content and fades each newly presented content in.
	/// </summary>
	public class TransitionPresenter : ContentPresenter {

		/// <summary>
		/// Identifies the <see cref="IsFirstContentTransitionEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsFirstContentTransitionEnabledProperty = DependencyProperty.Register("IsFirstContentTransitionEnabled", typeof(bool), typeof(TransitionPresenter), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="IsTransitioningEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsTransitioningEnabledProperty = DependencyProperty.Register("IsTransitioningEnabled", typeof(bool), typeof(TransitionPresenter), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="TransitionDuration"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(Duration), typeof(TransitionPresenter), new FrameworkPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(200))));

		/// <summary>
		/// Set once the presenter has shown any content, so that only later contents count as a change.
		/// </summary>
		private bool hasPresentedContent;

		/// <summary>
		/// Gets or sets a value indicating whether the first content presented is faded in as well.
		/// </summary>
		public bool IsFirstContentTransitionEnabled {
			get { return (bool)this.GetValue(IsFirstContentTransitionEnabledProperty); }
			set { this.SetValue(IsFirstContentTransitionEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether a change of content is faded in.
		/// </summary>
		public bool IsTransitioningEnabled {
			get { return (bool)this.GetValue(IsTransitioningEnabledProperty); }
			set { this.SetValue(IsTransitioningEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the duration of the fade.
		/// </summary>
		public Duration TransitionDuration {
			get { return (Duration)this.GetValue(TransitionDurationProperty); }
			set { this.SetValue(TransitionDurationProperty, value); }
		}

		/// <summary>
		/// Starts the fade when the content changes.
		/// </summary>
		/// <param name="e">Event data for the property change.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);

			if ((e.Property == ContentProperty) && (e.NewValue != null)) {
				if ((this.IsTransitioningEnabled) && ((this.hasPresentedContent) || (this.IsFirstContentTransitionEnabled)))
					this.BeginAnimation(OpacityProperty, new DoubleAnimation(0.0, 1.0, this.TransitionDuration));
				this.hasPresentedContent = true;
			}
		}
	}
}
