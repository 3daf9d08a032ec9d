/*
 * Provides a fixed palette of WPF colors as static read-only properties, each parsed from a
 * six-digit hex string: six grays, three blues, an orange, white, a near-black and six status
 * colors.
 */
using System.Windows.Media;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Sealed and holding only static members, but no constructor is declared, so the compiler's
    /// public parameterless one still exists.
    /// </summary>
    public sealed class TallalorUIColors
    {
        /// <summary>
        /// Each getter parses its string again on every access instead of caching it, so a
        /// malformed string would throw only when that property is read.
        /// </summary>
        public static Color Gray { get { return (Color)ColorConverter.ConvertFromString("#ABB1C3"); } }
        public static Color LightGray { get { return (Color)ColorConverter.ConvertFromString("#D1D7E1"); } }
        public static Color MediumGray { get { return (Color)ColorConverter.ConvertFromString("#7D8297"); } }
        public static Color DarkGray { get { return (Color)ColorConverter.ConvertFromString("#495268"); } }
        public static Color EnclosureGray { get { return (Color)ColorConverter.ConvertFromString("#F0F2F7"); } }
        public static Color Anthracite { get { return (Color)ColorConverter.ConvertFromString("#293347"); } }
        public static Color Black { get { return (Color)ColorConverter.ConvertFromString("#081B2F"); } }
        /// <summary>
        /// The strings have no alpha digits, so ColorConverter gives every color here full opacity,
        /// alpha 255.
        /// </summary>
        public static Color White { get { return (Color)ColorConverter.ConvertFromString("#FFFFFF"); } }
        public static Color Blue { get { return (Color)ColorConverter.ConvertFromString("#0085D6"); } }
        public static Color PaleBlue { get { return (Color)ColorConverter.ConvertFromString("#77D6FC"); } }
        public static Color ShadedBlue { get { return (Color)ColorConverter.ConvertFromString("#0554A3"); } }
        public static Color Orange { get { return (Color)ColorConverter.ConvertFromString("#FF9100"); } }
        public static Color StatusBlue { get { return (Color)ColorConverter.ConvertFromString("#0099FF"); } }
        public static Color StatusYellow { get { return (Color)ColorConverter.ConvertFromString("#FFFF00"); } }
        public static Color StatusRed { get { return (Color)ColorConverter.ConvertFromString("#FF0000"); } }
        public static Color StatusMagenta { get { return (Color)ColorConverter.ConvertFromString("#FF00FF"); } }
        public static Color StatusCyan { get { return (Color)ColorConverter.ConvertFromString("#00FFFF"); } }
        public static Color StatusGreen { get { return (Color)ColorConverter.ConvertFromString("#33FF00"); } }
    }
}
