using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.Wizard {
    /// <summary>
    /// Represents a button that can be displayed in a <see cref="Wizard"/> page.
    /// </summary>
    public class CommandButton : Button {

        /// <summary>
        /// Identifies the <see cref="BackgroundHover"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundHoverProperty = DependencyProperty.Register("BackgroundHover", typeof(Brush), typeof(CommandButton), new FrameworkPropertyMetadata((Brush)null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="BackgroundPressed"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundPressedProperty = DependencyProperty.Register("BackgroundPressed", typeof(Brush), typeof(CommandButton), new FrameworkPropertyMetadata((Brush)null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Identifies the <see cref="BulletTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BulletTemplateProperty = DependencyProperty.Register("BulletTemplate", typeof(DataTemplate), typeof(CommandButton), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CommandButton), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Initializes the <see cref="CommandButton"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static CommandButton() {
            // Points the default style key at this type, so the theme style written for
            // CommandButton is used instead of the one for Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommandButton), new FrameworkPropertyMetadata(typeof(CommandButton)));
        }
        
        /// <summary>
        /// Gets or sets the background brush when the mouse is hovering over the button.
        /// </summary>
        /// <value>The background brush when the mouse is hovering over the button.</value>
        public Brush BackgroundHover {
            // The hover and pressed brushes default to null and are registered with AffectsRender,
            // so changing either one causes a re-render. How a null brush looks is left to the
            // control template.
            get { return (Brush)GetValue(BackgroundHoverProperty); }
            set { SetValue(BackgroundHoverProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background brush when a mouse button is pressed over the button.
        /// </summary>
        /// <value>The background brush when a mouse button is pressed over the button.</value>
        public Brush BackgroundPressed {
            get { return (Brush)GetValue(BackgroundPressedProperty); }
            set { SetValue(BackgroundPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template used to display the bullet.
        /// </summary>
        /// <value>The template used to display the bullet.</value>
        public DataTemplate BulletTemplate {
            // The bullet template and the title set no layout or render flags; a change shows only
            // where the template binds to them.
            get { return (DataTemplate)GetValue(BulletTemplateProperty); }
            set { SetValue(BulletTemplateProperty, value); }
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
