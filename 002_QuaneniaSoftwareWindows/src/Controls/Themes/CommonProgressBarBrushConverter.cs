using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace QuaneniaSoftware.Windows.Controls.Themes {

	/// <summary>
	/// Converts a series of values to a brush used by a common progress bar.
	/// </summary>
	public class CommonProgressBarBrushConverter : IMultiValueConverter {

		/// <summary>
		/// Converts source values to a value for the binding target.
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// A return value of <see cref="T:System.Windows.DependencyProperty"/>.<see cref="F:System.Windows.DependencyProperty.UnsetValue"/>
		/// indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> if it is available, or else will use the default value.
		/// A return value of <see cref="T:System.Windows.Data.Binding"/>.<see cref="F:System.Windows.Data.Binding.DoNothing"/> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> or the default value.
		/// </returns>
		/// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding"/> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the source binding has no value to provide for conversion.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			// Exactly six values are expected, in this order: brush, show-hatched flag, animate
			// flag, width, height, animation time. If any is missing, null or of the wrong type,
			// the result is null.
			if ((values == null) || (values.Length != 6) || (values[0] == null) || (values[1] == null) || (values[2] == null) || (values[3] == null) || (values[4] == null) || (values[5] == null) ||
				(!typeof(Brush).IsAssignableFrom(values[0].GetType())) || (!typeof(bool).IsAssignableFrom(values[1].GetType())) || (!typeof(bool).IsAssignableFrom(values[2].GetType())) || (!typeof(double).IsAssignableFrom(values[3].GetType())) || (!typeof(double).IsAssignableFrom(values[4].GetType())) || (!typeof(double).IsAssignableFrom(values[5].GetType()))) {
				return null;
			}

			// Get the parameters that were passed in
			Brush itemBrush = (Brush)values[0];
			bool showHatched = (bool)values[1];
			bool animateHatched = (bool)values[2];
			double width = (double)values[3];
			double height = (double)values[4];
			double animationTime = (double)values[5];

			// A zero, negative, infinite or NaN size cannot form a valid viewbox, so no brush is
			// produced.
			if ((width <= 0) || double.IsInfinity(width) || double.IsNaN(width) || (height <= 0) || double.IsInfinity(height) || double.IsNaN(height)) return null;

			// Create the drawing brush
			DrawingBrush tileBrush = new DrawingBrush();
			// Absolute units map the viewbox and viewport one-to-one in pixels of the element.
			tileBrush.Viewbox = tileBrush.Viewport = new Rect(0, 0, width, height);
			tileBrush.ViewboxUnits = tileBrush.ViewportUnits = BrushMappingMode.Absolute;
			tileBrush.TileMode = TileMode.None;
			tileBrush.Stretch = Stretch.None;

			// Create a drawing group
			DrawingGroup myDrawingGroup = new DrawingGroup();
			DrawingContext dc = myDrawingGroup.Open();
			try {
				double xLocation = 0;

				// If needed, draw the hatched bar
			#region Hatch
				double hatchWidth = 6;
				double hatchGap = 2;
				// One stripe period is a 6-pixel block plus a 2-pixel gap, 8 pixels in all.
				double progressWidth = hatchWidth + hatchGap;
				if (showHatched) {
					// The hatched part spans 30% of the width. For example, width 200 gives 60.
					double changeWidth = width * .3;

					if (animateHatched) {
						// Animate the brush
						width = -width;
						tileBrush.Viewbox = tileBrush.Viewport = new Rect(width, 0, changeWidth - width, height);
						// The cycle length scales with animationTime. For example, 800 gives 800 /
						// 8 * 100 = 10000 ms per cycle.
						TimeSpan duration = TimeSpan.FromMilliseconds(animationTime / progressWidth * 100);
						DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
						animation.Duration = new Duration(duration);
						animation.RepeatBehavior = RepeatBehavior.Forever;
						animation.KeyFrames.Add(new LinearDoubleKeyFrame(animationTime, KeyTime.FromTimeSpan(duration)));
						TranslateTransform transform = new TranslateTransform();
						transform.BeginAnimation(TranslateTransform.XProperty, animation);
						tileBrush.Transform = transform;
					}
					else {
						// Animate the brush in a discrete manner, otherwise it can look choppy
						int jumps = (int)Math.Ceiling(width / progressWidth);
						width = -jumps * progressWidth;
						tileBrush.Viewbox = tileBrush.Viewport = new Rect(width, 0, changeWidth - width, height);
						DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
						animation.Duration = new Duration(TimeSpan.FromMilliseconds(jumps * 100));
						animation.RepeatBehavior = RepeatBehavior.Forever;
						for (int i = 1; i <= jumps; ++i)
							animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(i * progressWidth, KeyTime.Uniform));

						TranslateTransform transform = new TranslateTransform();
						transform.BeginAnimation(TranslateTransform.XProperty, animation);
						tileBrush.Transform = transform;
					}
					if (animateHatched) {
						dc.DrawRectangle(itemBrush, null, new Rect(width + xLocation, 0, changeWidth, height));
					}
					else {
						// Only whole stripes that fit before changeWidth are drawn. They are
						// shifted into the negative region the viewbox covers.
						while (xLocation + hatchWidth < changeWidth) {
							dc.DrawRectangle(itemBrush, null, new Rect(width + xLocation, 0, hatchWidth, height));
							xLocation += progressWidth;
						}
					}

					// Setup for drawing the clean bar

					width = changeWidth;
					xLocation = 0;
				}
			#endregion

				// Draw the clean bar
			#region Clean
				if (animateHatched) {
					dc.DrawRectangle(itemBrush, null, new Rect(0, 0, width, height));
				}
				else {
					while (xLocation + hatchWidth < width) {
						dc.DrawRectangle(itemBrush, null, new Rect(xLocation, 0, hatchWidth, height));
						xLocation += progressWidth;
					}

					// If we have leftover room, draw that
					double leftOver = width - xLocation;
					// The partial block is drawn only when the bar is not hatched and width equals
					// animationTime within 0.00001.
					if ((!showHatched) && (leftOver > 0) && (Math.Abs(width - animationTime) < 0.00001))
						dc.DrawRectangle(itemBrush, null, new Rect(xLocation, 0, leftOver, height));
				}
			#endregion
			}
			finally {
				// Closing commits the drawing into the group. Doing it in finally keeps the
				// context from being left open if drawing throws.
				dc.Close();
			}

			// The group is assigned only after the context is closed, when it holds the finished
			// content.
			tileBrush.Drawing = myDrawingGroup;
			return tileBrush;
		}

		/// <summary>
		/// Converts a binding target value to the source binding values.
		/// </summary>
		/// <returns>
		/// An array of values that have been converted from the target value back to the source values.
		/// </returns>
		/// <param name="value">The value that the binding target produces.</param>
		/// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			return null;
		}
	}
}
