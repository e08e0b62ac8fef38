/*
 * Supplies fixed resource key names for chart styling: red and green foreground keys for upload
 * and download, primary and secondary text colors, a background color, and two font-size keys.
 * Each is a static get-only auto-property, so the names cannot be reassigned at run time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using NetLimiter.Service;

namespace NLClientApp.Stats
{
    public class ChartStyleHelper
    {
        public static string ULColorKey
        {
            get;
        } = "Accent_Color_FgRed";
        public static string DLColorKey
        {
            get;
        } = "Accent_Color_FgGreen";
        public static string TextColorKey
        {
            get;
        } = "Accent_Color_FgPrimary";
        public static string Text2ColorKey
        {
            get;
        } = "Accent_Color_FgSecondary";
        public static string TextBg
        {
            get;
        } = "Accent_Color_Bg";
        public static string LabelTextSizeKey
        {
            get;
        } = "Font12";
        public static string HeaderTextSizeKey
        {
            get;
        } = "Font14";
    }
}
