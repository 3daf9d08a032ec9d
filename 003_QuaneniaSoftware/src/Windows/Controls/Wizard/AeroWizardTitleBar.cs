using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Windows.Controls.Wizard {

    /// <summary>
    /// Represents the title bar of an Aero window.
    /// </summary>
    [TemplatePart(Name = IconPartName, Type = typeof(Image))]
    [TemplatePart(Name = TitlePartName, Type = typeof(TextBlock))]
    public class AeroWizardTitleBar : Control {

        /// <summary>
        /// Both template parts are looked up on each access and may be absent. Without the icon
        /// part, every press is treated as a press away from the icon. Without the title part, no
        /// title effects are applied.
        /// </summary>
        private const string IconPartName = "PART_Icon";
        private const string TitlePartName = "PART_Title";

        /// <summary>
        /// Time and position of the previous left-button press, used to detect a double click on
        /// the icon. Starting at MinValue means the first press can never count as the second half
        /// of a pair.
        /// </summary>
        private DateTime lastMouseDownDateTime = DateTime.MinValue;
        private Point lastMousePosition;
        /// <summary>
        /// The last window state seen, so that the bitmap effects are rebuilt only when the state
        /// actually changes.
        /// </summary>
        private WindowState windowState = WindowState.Normal;

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(AeroWizardTitleBar), new FrameworkPropertyMetadata((ImageSource)null, null, new CoerceValueCallback(CoerceIconPropertyValue)));

        /// <summary>
        /// Identifies the <see cref="IsGlassActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGlassActiveProperty = DependencyProperty.Register("IsGlassActive", typeof(bool), typeof(AeroWizardTitleBar), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsGlassActivePropertyChanged)));

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AeroWizardTitleBar), new FrameworkPropertyMetadata((string)null, null, new CoerceValueCallback(CoerceTitlePropertyValue)));

        /// <summary>
        /// Initializes the <see cref="AeroWizardTitleBar"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static AeroWizardTitleBar() {
            // The title bar never takes keyboard focus and is skipped by Tab navigation.
            IsTabStopProperty.OverrideMetadata(typeof(AeroWizardTitleBar), new FrameworkPropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AeroWizardTitleBar), new FrameworkPropertyMetadata(typeof(AeroWizardTitleBar)));
            FocusableProperty.OverrideMetadata(typeof(AeroWizardTitleBar), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Coerces the <see cref="IconProperty"/> to a valid value.
        /// </summary>
        /// <param name="obj">The dependency object on which the coercion is performed.</param>
        /// <param name="value">The coerced property value.</param>
        /// <returns>The coerced value.</returns>
        private static object CoerceIconPropertyValue(DependencyObject obj, object value) {
            return value;
        }

        /// <summary>
        /// Coerces the <see cref="TitleProperty"/> to a valid value.
        /// </summary>
        /// <param name="obj">The dependency object on which the coercion is performed.</param>
        /// <param name="value">The coerced property value.</param>
        /// <returns>The coerced value.</returns>
        private static object CoerceTitlePropertyValue(DependencyObject obj, object value) {
            return value;
        }

        /// <summary>
        /// Gets the icon control.
        /// </summary>
        /// <value>The icon control.</value>
        private Image IconControl {
            get { return GetTemplateChild(IconPartName) as Image; }
        }

        /// <summary>
        /// Called after the value of the <see cref="IsGlassActiveProperty"/> dependency property has changed.
        /// </summary>
        /// <param name="obj">The dependency object on which the event is being handled.</param>
        /// <param name="e">Event information.</param>
        private static void OnIsGlassActivePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            AeroWizardTitleBar titleBar = (AeroWizardTitleBar)obj;
            // Every window-related step in this class, including the effect update, is skipped
            // when the application is hosted in a browser.
            if (!BrowserInteropHelper.IsBrowserHosted)
                titleBar.UpdateBitmapEffects();
        }

		/// <summary>
		/// Called when the left mouse button is pressed while the mouse is over the title bar and window drag is supported.
		/// </summary>
		/// <param name="e">Event information.</param>
        private void ProcessWindowedMouseLeftButtonDown(MouseButtonEventArgs e) {
            Point position = e.GetPosition((IInputElement)this);
            Image iconControl = IconControl;
            if ((iconControl != null) && iconControl.IsMouseOver) {
                GlassWindow glassWindow = Window.GetWindow(this) as GlassWindow;
                if (glassWindow != null) {
                    // A second press on the icon within 500 ms, and no more than 2 units away on
                    // each axis, closes the window if closing is allowed. For example, presses 300
                    // ms apart at (10,10) and (11,12) close it; presses 600 ms apart, or 3 units
                    // apart, show the system menu instead.
                    if ((DateTime.Now.Subtract(lastMouseDownDateTime).TotalMilliseconds < 500) && (Math.Abs(lastMousePosition.X - position.X) <= 2) && (Math.Abs(lastMousePosition.Y - position.Y) <= 2)) {
                        if (glassWindow.CanClose)
							glassWindow.Close();
                    }
                    else {
                        glassWindow.ShowSystemMenu(iconControl);
                    }
                }
            }
            else {
                // Away from the icon, a single press starts a drag and a double press toggles the
                // maximized state; a ClickCount of 3 or more does nothing.
                if (e.ClickCount == 1) {
                    GlassWindow glassWindow = Window.GetWindow(this) as GlassWindow;
                    if (glassWindow != null)
                        glassWindow.DragMove();
                }
                else if (e.ClickCount == 2) {
                    GlassWindow glassWindow = Window.GetWindow(this) as GlassWindow;
                    if ((glassWindow != null) && glassWindow.CanToggleMaximizedState)
                        glassWindow.ToggleMaximizedState();
                }
            }
            // These are recorded on every press, including presses away from the icon. A quick
            // press near the icon's edge followed by one on the icon can therefore count as a
            // double click.
            lastMousePosition = position;
            lastMouseDownDateTime = DateTime.Now;
        }

		/// <summary>
		/// Called when the right mouse button is released while the mouse is over the title bar and window drag is supported.
		/// </summary>
		/// <param name="e">Event information.</param>
		private void ProcessWindowedMouseRightButtonUp(MouseButtonEventArgs e) {
            GlassWindow glassWindow = Window.GetWindow(this) as GlassWindow;
            if (glassWindow != null)
                glassWindow.ShowSystemMenu(e.GetPosition((IInputElement)glassWindow));
        }

		/// <summary>
		/// Called when the render size changes, updating the effects if the window state has changed.
		/// </summary>
        private void ProcessWindowedRenderSizeChanged() {
            Window window = Window.GetWindow(this);
            // Size changes are the only signal used to notice that the window has been maximized
            // or restored.
            if ((window != null) && (window.WindowState != windowState)) {
                windowState = window.WindowState;
                UpdateBitmapEffects();
            }
        }

		/// <summary>
		/// Called when the visual parent changes in a non-hosted window.
		/// </summary>
        private void ProcessWindowedVisualParentChanged() {
            GlassWindow glassWindow = Window.GetWindow(this) as GlassWindow;
            if (glassWindow != null) {
                // A one-way binding to the hosting glass window keeps IsGlassActive in step with
                // it, and each change triggers the effect update. Outside a GlassWindow the
                // binding is removed.
                SetBinding(AeroWizardTitleBar.IsGlassActiveProperty, new Binding("IsGlassActive") { Source = glassWindow, Mode = BindingMode.OneWay });
            }
            else
                BindingOperations.ClearBinding(this, AeroWizardTitleBar.IsGlassActiveProperty);
        }

        /// <summary>
        /// Gets the title control.
        /// </summary>
        /// <value>The title control.</value>
        private TextBlock TitleControl {
            get { return GetTemplateChild(TitlePartName) as TextBlock; }
        }

        /// <summary>
        /// Updates the bitmap effects.
        /// </summary>
        private void UpdateBitmapEffects() {

			// Get the title
            TextBlock titleControl = TitleControl;
            // Until the template provides the title part, nothing is changed here.
            if (titleControl == null)
                return;

            // The text colour and the glow colour are always opposite to each other.
            if (IsGlassActive) {
				// Set the title glow effect (white glow normally, black glow when maximized)
                Foreground = windowState == WindowState.Maximized ? Brushes.White : Brushes.Black;
                OuterGlowBitmapEffect bitmapEffect = new OuterGlowBitmapEffect();
                bitmapEffect.GlowSize = 8;
                bitmapEffect.GlowColor = windowState == WindowState.Maximized ? Colors.Black : Colors.White;
                titleControl.BitmapEffect = bitmapEffect;
			}
            else {
                // Clear title effect
                ClearValue(TextBlock.ForegroundProperty);
                titleControl.BitmapEffect = null;
            }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public ImageSource Icon {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the glass is active.
        /// </summary>
        /// <value>A value indicating whether the glass is active.</value>
        public bool IsGlassActive {
            get { return (bool)GetValue(IsGlassActiveProperty); }
            set { SetValue(IsGlassActiveProperty, value); }
        }

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown"/> event occurs.
		/// </summary>
		/// <param name="e">Event information.</param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            // Presses already handled elsewhere, for example by an element inside the template, do
            // not drag, close or open the menu.
            if (!e.Handled && !BrowserInteropHelper.IsBrowserHosted)
                ProcessWindowedMouseLeftButtonDown(e);
        }

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseRightButtonUp"/> event occurs.
		/// </summary>
		/// <param name="e">Event information.</param>
		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e) {
            base.OnMouseRightButtonUp(e);
            // A release that is already handled does not open the system menu.
            if (!e.Handled && !BrowserInteropHelper.IsBrowserHosted)
                ProcessWindowedMouseRightButtonUp(e);
        }

		/// <summary>
		/// Called when the size of this element changes.
		/// </summary>
		/// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            if (!BrowserInteropHelper.IsBrowserHosted)
                ProcessWindowedRenderSizeChanged();
        }

		/// <summary>
		/// Called when the parent of this element in the visual tree is changed.
		/// </summary>
		/// <param name="oldParent">The old parent element.</param>
		protected override void OnVisualParentChanged(DependencyObject oldParent) {
            base.OnVisualParentChanged(oldParent);
            if (!BrowserInteropHelper.IsBrowserHosted)
                ProcessWindowedVisualParentChanged();
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
