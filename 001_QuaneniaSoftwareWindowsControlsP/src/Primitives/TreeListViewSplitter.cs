using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a thumb used to adjust the size of columns in a <see cref="TreeListView"/> control.
	/// </summary>
	[StyleTypedProperty(Property = "PreviewStyle", StyleTargetType = typeof(Control))]
	public class TreeListViewSplitter : Thumb {

		/// <summary>
		/// Identifies the <see cref="BackgroundHeader"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackgroundHeaderProperty = DependencyProperty.Register("BackgroundHeader", typeof(Brush), typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="BackgroundNormal"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackgroundNormalProperty = DependencyProperty.Register("BackgroundNormal", typeof(Brush), typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(null));

        /// <summary>
		/// Identifies the <see cref="IsInHeader"/> dependency property.
		/// </summary>
        public static readonly DependencyProperty IsInHeaderProperty = DependencyProperty.Register("IsInHeader", typeof(Boolean), typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(false));

        /// <summary>
		/// Identifies the <see cref="PreviewStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PreviewStyleProperty = DependencyProperty.Register("PreviewStyle", typeof(Style), typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="ResizeBehavior"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ResizeBehaviorProperty = DependencyProperty.Register("ResizeBehavior", typeof(GridResizeBehavior), typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(GridResizeBehavior.CurrentAndNext));

		/// <summary>
		/// Identifies the <see cref="ShowsPreview"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowsPreviewProperty = DependencyProperty.Register("ShowsPreview", typeof(Boolean), typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Non-null only while a resize is in progress, either a mouse drag or a single keyboard
		/// step; every handler treats null as "nothing to do".
		/// </summary>
		private ResizeData data;

		
		/// <summary>
		/// Metadata overrides and class handlers must run once per type, which a static constructor
		/// guarantees.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static TreeListViewSplitter() {
			// Override default dependency property metadata

			// On DefaultStyleKeyProperty, it's important to do this inside the constructor,
			// because if you do it inline you may get an exception about trying to
			// change a key during a call to GetHashCode in your app that uses themes.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(typeof(TreeListViewSplitter)));

			// The east-west resize cursor is the default, so styles can still override it.
			CursorProperty.OverrideMetadata(typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(Cursors.SizeWE));
			// The splitter is kept out of focus and tab order, so clicking or tabbing through the
			// grid never stops on it.
			FocusableProperty.OverrideMetadata(typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(false));

			IsTabStopProperty.OverrideMetadata(typeof(TreeListViewSplitter), new FrameworkPropertyMetadata(false));

			// Class handlers are registered once for every instance, and the sender is always a
			// TreeListViewSplitter, so the casts in the handlers hold.
			EventManager.RegisterClassHandler(typeof(TreeListViewSplitter), DragCompletedEvent, new DragCompletedEventHandler(OnDragCompletedEvent));
			EventManager.RegisterClassHandler(typeof(TreeListViewSplitter), DragDeltaEvent, new DragDeltaEventHandler(OnDragDeltaEvent));
			EventManager.RegisterClassHandler(typeof(TreeListViewSplitter), DragStartedEvent, new DragStartedEventHandler(OnDragStartedEvent));
		}


		/// <summary>
		/// Checks to see if the two numbers are the same.
		/// </summary>
		/// <param name="value1">The first number.</param>
		/// <param name="value2">The second number.</param>
		/// <returns><b>true</b> if the two numbers are close; otherwise, <b>false</b>.</returns>
		private static bool AreClose(double value1, double value2) {
			// Exact equality is checked first because equal infinities subtract to NaN, which
			// fails both comparisons below.
			if (value1 == value2)
				return true;
			// The tolerance scales with the magnitudes, using double epsilon (about 2.22e-16). For
			// 100 and 200 it is (100 + 200 + 10) * 2.22e-16, about 6.9e-14, and the difference
			// must lie strictly inside plus or minus that.
			double num1 = (((Math.Abs(value1) + Math.Abs(value2)) + 10d) * 2.2204460492503131E-16d);
			double num2 = value1 - value2;
			if (-num1 < num2)
				return (num1 > num2);
			return false;
		}

		/// <summary>
		/// Cancels the current resize operation.
		/// </summary>
		private void CancelResize() {
			// Remove the preview adorner
			if (data.ShowsPreview)
				RemovePreviewAdorner();

			// Restore the original sizes
			else {
				// Only direct mode changed the columns, so the saved GridLength values go back.
				// Preview mode never touched them, so removing the adorner is enough there.
				data.Definition1.SetValue(ColumnDefinition.WidthProperty, data.OriginalDefinition1Length);
				data.Definition2.SetValue(ColumnDefinition.WidthProperty, data.OriginalDefinition2Length);
			}

			// Clearing the data makes later drag events and Escape no-ops for this resize.
			data = null;
		}

		/// <summary>
		/// Gets or sets the resize data.
		/// </summary>
		/// <value>The resize data.</value>
		private ResizeData Data {
			get { return data; }
			set { data = value; }
		}

		/// <summary>
		/// Called to obtain the minimum and maximum values that the splitter can move.
		/// </summary>
		/// <param name="minDelta">The minimum change.</param>
		/// <param name="maxDelta">The maximum change.</param>
		private void GetDeltaConstraints(out double minDelta, out double maxDelta) {
			// Get basic constraints
			double actual1 = Data.Definition1.ActualWidth;
			// MaxWidth is infinite unless set, so the maximum-based limits below can be unbounded.
			double min1 = Data.Definition1.MinWidth;
			double max1 = Data.Definition1.MaxWidth;
			double actual2 = Data.Definition2.ActualWidth;
			double min2 = Data.Definition2.MinWidth;
			double max2 = Data.Definition2.MaxWidth;

			// Account for splitter width
			if (Data.SplitterIndex == Data.Definition1Index)
				min1 = Math.Max(min1, Data.SplitterLength);
			else if (Data.SplitterIndex == Data.Definition2Index)
				min2 = Math.Max(min2, Data.SplitterLength);

			// To split, check both definitions
			if (Data.SplitBehavior == SplitBehavior.Split) {
				// Moving left is limited by how far column 1 can shrink and column 2 can grow.
				// Moving right is limited the other way. For example, actual1 = 100 and min1 = 20
				// with an unbounded max2 gives minDelta = -80.
				minDelta = -Math.Min(actual1 - min1, max2 - actual2);
				maxDelta = Math.Min(max1 - actual1, actual2 - min2);
			}

			// Otherwise, only check one definition
			else if (Data.SplitBehavior == SplitBehavior.Resize1) {
				// Only column 1 changes, so only its own limits apply.
				minDelta = min1 - actual1;
				maxDelta = max1 - actual1;
			}
			else {
				// Column 2 becomes actual2 - change, so its limits invert. With actual2 = 150,
				// min2 = 30 and max2 = 400, the change must lie between -250 and 120.
				minDelta = actual2 - max2;
				maxDelta = actual2 - min2;
			}
		}

		/// <summary>
		/// Returns the effective resize behavior.
		/// </summary>
		/// <returns>The effective resize behavior.</returns>
		private GridResizeBehavior GetEffectiveResizeBehavior() {
			// BasedOnAlignment maps Left to PreviousAndCurrent and Right to CurrentAndNext. Center
			// and Stretch map to PreviousAndNext.
			GridResizeBehavior resizeBehavior = ResizeBehavior;
			if (resizeBehavior == GridResizeBehavior.BasedOnAlignment) {
				if (HorizontalAlignment.Left == HorizontalAlignment)
					return GridResizeBehavior.PreviousAndCurrent;
				else if (HorizontalAlignment.Right == HorizontalAlignment)
					return GridResizeBehavior.CurrentAndNext;
				else
					return GridResizeBehavior.PreviousAndNext;
			}

			return resizeBehavior;
		}

		/// <summary>
		/// Initializes the resize data.
		/// </summary>
		/// <param name="showsPreview">A value indicating whether the splitter should show a preview as it's resizing.</param>
		private void InitializeData(bool showsPreview) {
			// Get the grid
			Grid grid = (Parent as Grid ?? VisualTreeHelper.GetParent(this) as Grid);
			// Outside a Grid the data stays null, so drags and arrow keys do nothing.
			if (null != grid) {
				Data = new ResizeData();

				Data.Grid = grid;
				Data.ShowsPreview = showsPreview;
				Data.ResizeBehavior = GetEffectiveResizeBehavior();
				// This width becomes the minimum of whichever resized column holds the splitter,
				// so that column cannot shrink below the splitter.
				Data.SplitterLength = ActualWidth;
				
				// When the columns cannot be resolved, the data is dropped so callers see null and
				// skip the resize.
				if (SetupDefinitionsToResize()) {

					// Setup preview
					SetupPreview();
				}
				else
					Data = null;
			}
		}

		/// <summary>
		/// Moves the splitter by a specified amount.
		/// </summary>
		/// <param name="change">The change.</param>
		private void MoveSplitter(double change) {
			// Get the definitions
			ColumnDefinition leftColumn = Data.Definition1;
			ColumnDefinition rightColumn = Data.Definition2;
			if (null != leftColumn && null != rightColumn) {
				// Get the widths
				double leftWidth = leftColumn.ActualWidth;
				double rightWidth = rightColumn.ActualWidth;
				// In Split mode the two widths must still add up to their total at the start.
				// AreClose absorbs the floating-point noise in ActualWidth. A different total
				// means layout changed mid-resize.
				if (Data.SplitBehavior == SplitBehavior.Split && !AreClose((leftWidth + rightWidth), (Data.OriginalDefinition1ActualLength + Data.OriginalDefinition2ActualLength))) {
					// The user clicked while we're in the middle of trying to resize.  Cancel the resize.
					CancelResize();
				}
				else {
					// Adjust for flow direction
					if (FlowDirection != Data.Grid.FlowDirection)
						change = -change;

					// Get min and max
					double min;
					double max;
					// The limits are taken from the current widths, so the clamp is relative to
					// where the columns are now.
					GetDeltaConstraints(out min, out max);

					// Apply change
					change = Math.Min(Math.Max(change, min), max);

					// Set the column widths
					SetWidths(leftWidth + change, rightWidth - change);
				}
			}
		}

		/// <summary>
		/// With preview, the columns change only here, by the already clamped adorner offset.
		/// Without preview they were changed on each delta.
		/// </summary>
		private static void OnDragCompletedEvent(object sender, DragCompletedEventArgs e) {
			TreeListViewSplitter splitter = (TreeListViewSplitter)sender;
			if (null != splitter.Data) {
				// Move the splitter to the new location
				if (splitter.Data.ShowsPreview) {
					// The offset is read before the adorner is removed. MoveSplitter may cancel
					// and clear the data, and RemovePreviewAdorner tolerates that.
					splitter.MoveSplitter(splitter.Data.Adorner.OffsetX);
					splitter.RemovePreviewAdorner();
				}

				// Clear resize data
				splitter.Data = null;
			}
		}

		private static void OnDragDeltaEvent(object sender, DragDeltaEventArgs e) {
			// Update the preview, or move the splitter directly
			TreeListViewSplitter splitter = (TreeListViewSplitter)sender;
			if (null != splitter.Data) {
				// The preview uses the limits captured at drag start, because the columns do not
				// move until the drag completes.
				if (splitter.Data.ShowsPreview)
					splitter.Data.Adorner.OffsetX = Math.Min(Math.Max(e.HorizontalChange, splitter.Data.MinChange), splitter.Data.MaxChange);
				else
					splitter.MoveSplitter(e.HorizontalChange);
			}
		}

		/// <summary>
		/// InitializeData may leave Data null, and later drag events then ignore the drag.
		/// </summary>
		private static void OnDragStartedEvent(object sender, DragStartedEventArgs e) {
			TreeListViewSplitter splitter = (TreeListViewSplitter)sender;
			splitter.InitializeData(splitter.ShowsPreview);
		}

		/// <summary>
		/// Removes the preview adorner.
		/// </summary>
		private void RemovePreviewAdorner() {
			if (data != null && null != data.Adorner) {
				// The adorner is removed through its visual parent, the layer it was added to.
				AdornerLayer layer = VisualTreeHelper.GetParent(data.Adorner) as AdornerLayer;
				layer.Remove(data.Adorner);
			}
		}

		/// <summary>
		/// Sets the two column widths.
		/// </summary>
		/// <param name="width1">The width of the first column.</param>
		/// <param name="width2">The width of the second column.</param>
		private void SetWidths(double width1, double width2) {
			// All starred columns get their current pixel widths as star weights, so the total
			// weight equals the total width. For 100* and 200* moved by 30 the weights become 130*
			// and 170*, and other starred columns keep their size.
			if (SplitBehavior.Split == Data.SplitBehavior) {
				// Iterate columns
				// We have to do this to account for manually-set star widths
				// Starred columns will be sized according to their current value ratios
				for (int i = 0; i < Data.Grid.ColumnDefinitions.Count; i++) {
					
					// Get the definition
					ColumnDefinition definition = Data.Grid.ColumnDefinitions[i];

					// Set first priority & second priority columns
					if (i == Data.Definition1Index)
						definition.SetValue(ColumnDefinition.WidthProperty, new GridLength(width1, GridUnitType.Star));
					else if (i == Data.Definition2Index)
						definition.SetValue(ColumnDefinition.WidthProperty, new GridLength(width2, GridUnitType.Star));

					// Set other starred columns to their existing values
					// This is so that star values can be manually set in XAML and will adjust
					// relatively when the splitter is moved.
					else if (definition.Width.IsStar)
						definition.SetValue(ColumnDefinition.WidthProperty, new GridLength(definition.ActualWidth, GridUnitType.Star));
				}
			}
			else if (Data.SplitBehavior == SplitBehavior.Resize1) {
				// Resize1 means column 1 is not starred. Only it gets a fixed pixel width, and
				// column 2 keeps its own sizing.
				Data.Definition1.SetValue(ColumnDefinition.WidthProperty, new GridLength(width1));
			}
			else {
				// Resize2 means column 1 is starred and column 2 is not. Only column 2 gets a
				// fixed pixel width.
				Data.Definition2.SetValue(ColumnDefinition.WidthProperty, new GridLength(width2));
			}
		}

		/// <summary>
		/// Attempts to prepares resize data.
		/// </summary>
		/// <returns>
		/// <b>true</b> if the data was prepared successfully; otherwise, <b>false</b>.
		/// </returns>
		private Boolean SetupDefinitionsToResize() {
			// Get the column span
			int span = (int)GetValue(Grid.ColumnSpanProperty);
			// A splitter spanning more than one column cannot be resized and returns false.
			if (1 == span) {
				// Get the column
				int column = (int)GetValue(Grid.ColumnProperty);

				// Determine indices to resize
				int leftIndex1;
				int leftIndex2;
				// For a splitter in column 2: CurrentAndNext resizes columns 2 and 3,
				// PreviousAndCurrent resizes 1 and 2, and PreviousAndNext resizes 1 and 3.
				switch (Data.ResizeBehavior) {
					case GridResizeBehavior.CurrentAndNext:
						leftIndex1 = column;
						leftIndex2 = column + 1;
						break;
					case GridResizeBehavior.PreviousAndCurrent:
						leftIndex1 = column - 1;
						leftIndex2 = column;
						break;
					default:
						leftIndex1 = column - 1;
						leftIndex2 = column + 1;
						break;
				}

				// Both indices must exist. For example, column 0 with PreviousAndCurrent gives -1
				// and fails.
				if (leftIndex1 >= 0 && leftIndex2 < Data.Grid.ColumnDefinitions.Count) {
					// Get the definitions
					Data.SplitterIndex = column;
					Data.Definition1Index = leftIndex1;
					Data.Definition1 = Data.Grid.ColumnDefinitions[leftIndex1];
					// The GridLength values are kept for CancelResize. The actual widths are kept
					// for the Split-mode total check in MoveSplitter.
					Data.OriginalDefinition1Length = Data.Definition1.Width;
					Data.OriginalDefinition1ActualLength = Data.Definition1.ActualWidth;
					Data.Definition2Index = leftIndex2;
					Data.Definition2 = Data.Grid.ColumnDefinitions[leftIndex2];
					Data.OriginalDefinition2Length = Data.Definition2.Width;
					Data.OriginalDefinition2ActualLength = Data.Definition2.ActualWidth;

					// Get the kind of split behavior
					bool definition1IsStar = Data.Definition1.Width.IsStar;
					bool definition2IsStar = Data.Definition2.Width.IsStar;
					// Both starred gives Split. A non-star column 1 gives Resize1, even when
					// column 2 is also non-star. Otherwise the result is Resize2.
					if (definition1IsStar && definition2IsStar)
						Data.SplitBehavior = SplitBehavior.Split;
					else
						Data.SplitBehavior = (definition1IsStar == false ? SplitBehavior.Resize1 : SplitBehavior.Resize2);

					// Done
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets up preview resize data.
		/// </summary>
		private void SetupPreview() {
			// The limits are computed once here, because in preview mode the columns stay fixed
			// for the whole drag.
			if (Data.ShowsPreview) {
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(Data.Grid);
				if (null != adornerLayer) {
					// PreviewStyle may be null, and the preview control then takes its default
					// styling.
					Data.Adorner = new PreviewAdorner(this, PreviewStyle);
					adornerLayer.Add(Data.Adorner);

					// Get the minimum delta
					GetDeltaConstraints(out Data.MinChange, out Data.MaxChange);
				}
			}
		}

		/// <summary>
		/// Tries to move the splitter.
		/// </summary>
		/// <param name="change">The amount to move.</param>
		/// <returns>
		/// <b>true</b> if the move was successful; otherwise, <b>false</b>.
		/// </returns>
		internal bool TryMoveSplitter(double change) {
			// A drag already in progress owns Data, so a keyboard step is refused rather than
			// overwriting it.
			if (null != Data) return false;

			// Initialize the resize data
			InitializeData(false);

			if (null == Data) return false;

			// Arrow keys act in screen direction, so the sign flips under right-to-left flow,
			// before MoveSplitter's own flow adjustment.
			if (FlowDirection.RightToLeft == FlowDirection) change = -change;

			// Move the splitter
			MoveSplitter(change);

			// Clear the resize data
			this.Data = null;

			return true;
		}


		/// <summary>
		/// Gets or sets the background brush used by the splitter when in the header.
		/// </summary>
		/// <value>The background of the splitter when in the header.</value>
		public Brush BackgroundHeader {
			get { return (Brush)GetValue(BackgroundHeaderProperty); }
			set { SetValue(BackgroundHeaderProperty, value); }
		}

		/// <summary>
		/// Gets or sets the background brush used by the splitter when not in the header.
		/// </summary>
		/// <value>The background brush used by the splitter when not in the header.</value>
		public Brush BackgroundNormal {
			get { return (Brush)GetValue(BackgroundNormalProperty); }
			set { SetValue(BackgroundNormalProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the splitter is in the header.
		/// </summary>
		/// <value><b>true</b> if the splitter is in the header; otherwise, <b>false</b>.</value>
		public Boolean IsInHeader {
			get { return (Boolean)GetValue(IsInHeaderProperty); }
			set { SetValue(IsInHeaderProperty, value); }
		}
		
		/// <summary>
		/// Creates and returns a new <see cref="TreeListViewSplitterAutomationPeer"/> object.
		/// </summary>
		/// <returns>The new <see cref="TreeListViewSplitterAutomationPeer"/> object.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new TreeListViewSplitterAutomationPeer(this);
		}

		/// <summary>
		/// Called before the <see cref="UIElement.KeyDown"/> event occurs.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			switch (e.Key) {
				case Key.Left:
					// Each arrow press moves 10 device-independent pixels. The key counts as
					// handled only when a move was attempted.
					e.Handled = TryMoveSplitter(-10);
					break;
				case Key.Right:
					e.Handled = TryMoveSplitter(10);
					break;
				// Escape acts only mid-resize. Otherwise it is left unhandled for other elements.
				case Key.Escape:
					if (null != Data) {
						CancelResize();
						e.Handled = true;
					}
					break;
			}
		}

		/// <summary>
		/// Invoked when an unhandled <see cref="Keyboard.LostKeyboardFocus"/> attached event reaches an element in its route that is derived from this class.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
			// Losing focus mid-resize cancels it and restores the original widths.
			base.OnLostKeyboardFocus(e);
			
			if (null != Data)
				CancelResize();
		}

		/// <summary>
		/// Gets or sets the style of the preview.
		/// </summary>
		/// <value>The style of the preview.</value>
		public Style PreviewStyle {
			get { return (Style)GetValue(PreviewStyleProperty); }
			set { SetValue(PreviewStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets behavior of the splitter.
		/// </summary>
		/// <value>The resize behavior of the splitter.</value>
		public GridResizeBehavior ResizeBehavior {
			get { return (GridResizeBehavior)GetValue(ResizeBehaviorProperty); }
			set { SetValue(ResizeBehaviorProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the resize should be previewed.
		/// </summary>
		/// <value><b>true</b> if the resize should be previewed; otherwise, <b>false</b>.</value>
		public Boolean ShowsPreview {
			get { return (Boolean)GetValue(ShowsPreviewProperty); }
			set { SetValue(ShowsPreviewProperty, value); }
		}
		

		/// <summary>
		/// Represents a resize preview adorner.
		/// </summary>
		private sealed class PreviewAdorner : Adorner {

			private Decorator decorator;
			private TranslateTransform Translation;

			/// <summary>
			/// Initializes a new instance of the <see cref="PreviewAdorner"/> class.
			/// </summary>
			/// <param name="splitter">The splitter that owns the adorner.</param>
			/// <param name="previewStyle">The style used when creating the preview.</param>
			public PreviewAdorner(TreeListViewSplitter splitter, Style previewStyle) : base(splitter) {
				// Create the visual
				Control control = new Control();
				control.Style = previewStyle;
				// The preview is display only and takes no input.
				control.IsEnabled = false;
				
				// Wrap the visual in a decorator
				decorator = new Decorator();
				decorator.Child = control;
				// The transform is kept so that setting OffsetX shifts the preview without a new
				// layout pass.
				decorator.RenderTransform = (Translation = new TranslateTransform());

				// Track the visual node
				AddVisualChild(decorator);
			}

			/// <summary>
			/// When overridden in a derived class, returns a <see cref="System.Windows.Size"/> that represents the width and height of an element after its layout pass is completed.
			/// </summary>
			/// <param name="finalSize">The final area within the parent that this element should use to arrange itself and its children.</param>
			/// <returns>A <see cref="System.Windows.Size"/> that represents the actual size of the element that was used to arrange child content.</returns>
			protected override Size ArrangeOverride(Size finalSize) {
				// The decorator fills the adorned area at the origin, and only the transform moves
				// it.
				decorator.Arrange(new Rect(new Point(), finalSize));
				return finalSize;
			}

			/// <summary>
			/// Returns the child at the specified index.
			/// </summary>
			/// <param name="index">The zero-based index of the child.</param>
			/// <returns>The child at the specified index.</returns>
			protected override Visual GetVisualChild(int index) {
				// The adorner has exactly one visual child, the decorator.
				if (index != 0)
					throw new ArgumentOutOfRangeException("index", "Index must be 0");
				return decorator;
			}

			/// <summary>
			/// Gets or sets the horizontal offset of the preview.
			/// </summary>
			/// <value>The horizontal offset of the preview.</value>
			public double OffsetX {
				get { return this.Translation.X; }
				set { this.Translation.X = value; }
			}

			/// <summary>
			/// Gets the number of visual child elements within this element.
			/// </summary>
			protected override int VisualChildrenCount {
				get { return 1; }
			}
		}


		/// <summary>
		/// Defines the allowed split behaviors.
		/// </summary>
		private enum SplitBehavior {
			/// <summary>
			/// Split means both columns are starred and are resized together as weights.
			/// </summary>
			Split = 0,
			Resize1,
			Resize2,
		}


		/// <summary>
		/// Stores resize data.
		/// </summary>
		private class ResizeData {
			public ColumnDefinition Definition1;
			public int Definition1Index;
			public double OriginalDefinition1ActualLength;
			public GridLength OriginalDefinition1Length;
			
			public ColumnDefinition Definition2;
			public int Definition2Index;
			public double OriginalDefinition2ActualLength;
			public GridLength OriginalDefinition2Length;

			public PreviewAdorner Adorner;
			public bool ShowsPreview;
			public Grid Grid;
			/// <summary>
			/// MinChange and MaxChange are filled only when a preview adorner is created.
			/// </summary>
			public double MaxChange;
			public double MinChange;
			public GridResizeBehavior ResizeBehavior;
			public SplitBehavior SplitBehavior;
			/// <summary>
			/// SplitterIndex is the splitter's own column, compared against both definition
			/// indices.
			/// </summary>
			public int SplitterIndex;
			public double SplitterLength;
		}
	}
}
