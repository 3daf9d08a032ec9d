using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Implements a control that presents the summary of a selected item.
	/// </summary>
	[
		TemplatePart(Name = GripperPartName, Type = typeof(Thumb)),
		TemplatePart(Name = PresenterPartName, Type = typeof(ContentPresenter))
	]
	public class PropertyGridSummaryContentControl : ContentControl
	{
		private const string GripperPartName = "PART_Gripper";
		private const string PresenterPartName = "PART_Presenter";

		private Thumb gripper;
		/// <summary>
		/// Both values are valid only after a drag has started outside a browser host.
		/// </summary>
		private Size preDragSize;
		private Point preDragMousePosition;

		// CanAutoSize
		/// <summary>
		/// Identifies the <see cref="CanAutoSize"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CanAutoSizeProperty =
			DependencyProperty.Register(
				nameof(CanAutoSize),
				typeof(bool),
				typeof(PropertyGridSummaryContentControl),
				new FrameworkPropertyMetadata(true));

		// GripperBackground
		/// <summary>
		/// Identifies the <see cref="GripperBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GripperBackgroundProperty =
			DependencyProperty.Register(
				nameof(GripperBackground),
				typeof(Brush),
				typeof(PropertyGridSummaryContentControl),
				new FrameworkPropertyMetadata(Brushes.Transparent));

		// GripperForeground
		/// <summary>
		/// Identifies the <see cref="GripperForeground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GripperForegroundProperty =
			DependencyProperty.Register(
				nameof(GripperForeground),
				typeof(Brush),
				typeof(PropertyGridSummaryContentControl),
				new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0xB8, 0xB4, 0xA2))));

		/// <summary>
		/// Initializes static members of the <see cref="PropertyGridSummaryContentControl"/> class.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static PropertyGridSummaryContentControl()
		{
			// The control stays out of keyboard navigation. MinHeight also serves as the lower
			// bound for the drag clamp.
			IsTabStopProperty.OverrideMetadata(typeof(PropertyGridSummaryContentControl), new FrameworkPropertyMetadata(false));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridSummaryContentControl), new FrameworkPropertyMetadata(typeof(PropertyGridSummaryContentControl)));
			MinHeightProperty.OverrideMetadata(typeof(PropertyGridSummaryContentControl), new FrameworkPropertyMetadata(3.0));
			MinWidthProperty.OverrideMetadata(typeof(PropertyGridSummaryContentControl), new FrameworkPropertyMetadata(3.0));
			FocusableProperty.OverrideMetadata(typeof(PropertyGridSummaryContentControl), new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// Gets or sets whether the <see cref="PropertyGridSummaryContentControl"/> can be automatically sized.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="PropertyGridSummaryContentControl"/> can be automatically sized; otherwise, <c>false</c>.
		/// </value>
		public bool CanAutoSize
		{
			get => (bool)GetValue(CanAutoSizeProperty);
			set => SetValue(CanAutoSizeProperty, value);
		}

		/// <summary>
		/// Gets or sets the background brush for the child gripper control used to resize the control.
		/// </summary>
		/// <value>
		/// The background brush for the child gripper control used to resize the control.
		/// </value>
		public Brush GripperBackground
		{
			get => (Brush)GetValue(GripperBackgroundProperty);
			set => SetValue(GripperBackgroundProperty, value);
		}

		/// <summary>
		/// Gets or sets the foreground brush for the child gripper control used to resize the control.
		/// </summary>
		/// <value>
		/// The foreground brush for the child gripper control used to resize the control.
		/// </value>
		public Brush GripperForeground
		{
			get => (Brush)GetValue(GripperForegroundProperty);
			set => SetValue(GripperForegroundProperty, value);
		}

		/// <summary>
		/// Gets the child gripper control used to resize the control or <c>null</c> if it could not be found.
		/// </summary>
		/// <value>
		/// The child gripper control used to resize the control.
		/// </value>
		private Thumb Gripper => GetTemplateChild(GripperPartName) as Thumb;

		/// <summary>
		/// Handles the <see cref="Thumb.DragDelta"/> event of the <see cref="Gripper"/> object.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event data.</param>
		private void OnGripperDragDelta(object sender, DragDeltaEventArgs e)
		{
			// Both preferred dimensions are infinite, so Math.Min never caps the height; only the
			// MinHeight floor (3 by default) limits a drag.
			var preferred = new Size(double.PositiveInfinity, double.PositiveInfinity);
			var minimum = new Size(MinWidth, MinHeight);

			// When browser-hosted, each delta adjusts the current rendered height, and dragging up
			// (negative VerticalChange) grows the pane. For example, a 100-pixel height with a
			// change of -20 becomes 120.
			if (System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
				Height = Math.Min(preferred.Height, Math.Max(minimum.Height, RenderSize.Height - e.VerticalChange));
			else
			{
				// The mouse position is measured in screen coordinates against the point captured
				// at drag start, so the result does not depend on where the control itself sits
				// while it resizes. For example, a 150-pixel start height with the mouse moving
				// from Y=400 to Y=370 gives 180. Moving down 200 pixels gives -50, which is
				// clamped to 3.
				var currentMousePosition = PointToScreen(Mouse.GetPosition(this));
				Height = Math.Min(preferred.Height, Math.Max(minimum.Height, preDragSize.Height + (preDragMousePosition.Y - currentMousePosition.Y)));
			}
		}

		/// <summary>
		/// Handles the <see cref="Thumb.DragStarted"/> event of the <see cref="Gripper"/> object.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event data.</param>
		private void OnGripperDragStarted(object sender, DragStartedEventArgs e)
		{
			// The browser-hosted branch of the drag handler never reads these fields, so they are
			// captured only outside the browser.
			if (!System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
			{
				preDragMousePosition = PointToScreen(Mouse.GetPosition(this));
				preDragSize = RenderSize;
			}
		}

		/// <summary>
		/// Handles the <see cref="Control.MouseDoubleClick"/> event of the <see cref="Gripper"/> object.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event data.</param>
		private void OnGripperMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicking the gripper resets the size only while CanAutoSize is true, which is
			// the default.
			if (CanAutoSize)
				AutoSize();
		}

		/// <summary>
		/// Gets the child presenter control or <c>null</c> if it could not be found.
		/// </summary>
		/// <value>
		/// The child presenter control.
		/// </value>
		private ContentPresenter Presenter => GetTemplateChild(PresenterPartName) as ContentPresenter;
		
		/// <summary>
		/// Automatically resizes the underlying object.
		/// </summary>
		public void AutoSize()
		{
			// NaN clears an explicit size so layout sizes the control again. Width is reset too,
			// although dragging only ever sets Height.
			this.Width = double.NaN;
			this.Height = double.NaN;
		}

		/// <summary>
		/// Builds the visual tree for the property grid summary when a new template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Detach from the previous template's thumb so that reapplying a template neither
			// leaves handlers on the old thumb nor subscribes twice.
			if (gripper != null)
			{
				gripper.DragDelta -= OnGripperDragDelta;
				gripper.DragStarted -= OnGripperDragStarted;
				gripper.MouseDoubleClick -= OnGripperMouseDoubleClick;
			}

			// A template without PART_Gripper leaves this null; the control then cannot be resized
			// by dragging or double-click.
			gripper = Gripper;
			if (gripper != null)
			{
				gripper.DragDelta += OnGripperDragDelta;
				gripper.DragStarted += OnGripperDragStarted;
				gripper.MouseDoubleClick += OnGripperMouseDoubleClick;
			}
		}
	}
}
