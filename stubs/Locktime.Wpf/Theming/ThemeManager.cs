// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. Builds the theme resources from the chosen accents and font scale and merges them into
// the application's resources, replacing the previous theme dictionary.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Locktime.Wpf.Controls;
using Locktime.Wpf.MarkupExtensions;

namespace Locktime.Wpf.Theming
{
    public class ThemeManager
    {
        const string SystemDefaultAccentId = "SystemDefaultAccent";

        class AccentDef
        {
            public string Id;
            public Color Bg;
            public Color Fg;
            public bool IsBase;
        }

        static readonly Color White = Color.FromRgb(0xFF, 0xFF, 0xFF);
        static readonly Color Black = Color.FromRgb(0x00, 0x00, 0x00);

        // Base accents first, then the colour accents (text black on the light ones).
        static readonly AccentDef[] Accents =
        {
            new AccentDef { Id = "DarkAccent", Bg = Color.FromRgb(0x2D, 0x2D, 0x30), Fg = Color.FromRgb(0xF1, 0xF1, 0xF1), IsBase = true },
            new AccentDef { Id = "WhiteAccent", Bg = Color.FromRgb(0xFF, 0xFF, 0xFF), Fg = Color.FromRgb(0x1E, 0x1E, 0x1E), IsBase = true },
            new AccentDef { Id = "BlackAccent", Bg = Color.FromRgb(0x0A, 0x0A, 0x0A), Fg = Color.FromRgb(0xE0, 0xE0, 0xE0), IsBase = true },
            new AccentDef { Id = "RedAccent", Bg = Color.FromRgb(0xF4, 0x43, 0x36), Fg = White },
            new AccentDef { Id = "PinkAccent", Bg = Color.FromRgb(0xE9, 0x1E, 0x63), Fg = White },
            new AccentDef { Id = "PurpleAccent", Bg = Color.FromRgb(0x9C, 0x27, 0xB0), Fg = White },
            new AccentDef { Id = "DeepPurpleAccent", Bg = Color.FromRgb(0x67, 0x3A, 0xB7), Fg = White },
            new AccentDef { Id = "IndigoAccent", Bg = Color.FromRgb(0x3F, 0x51, 0xB5), Fg = White },
            new AccentDef { Id = "BlueAccent", Bg = Color.FromRgb(0x21, 0x96, 0xF3), Fg = White },
            new AccentDef { Id = "LightBlueAccent", Bg = Color.FromRgb(0x03, 0xA9, 0xF4), Fg = Black },
            new AccentDef { Id = "CyanAccent", Bg = Color.FromRgb(0x00, 0xBC, 0xD4), Fg = Black },
            new AccentDef { Id = "TealAccent", Bg = Color.FromRgb(0x00, 0x96, 0x88), Fg = White },
            new AccentDef { Id = "GreenAccent", Bg = Color.FromRgb(0x4C, 0xAF, 0x50), Fg = White },
            new AccentDef { Id = "LightGreenAccent", Bg = Color.FromRgb(0x8B, 0xC3, 0x4A), Fg = Black },
            new AccentDef { Id = "LimeAccent", Bg = Color.FromRgb(0xCD, 0xDC, 0x39), Fg = Black },
            new AccentDef { Id = "YellowAccent", Bg = Color.FromRgb(0xFF, 0xEB, 0x3B), Fg = Black },
            new AccentDef { Id = "AmberAccent", Bg = Color.FromRgb(0xFF, 0xC1, 0x07), Fg = Black },
            new AccentDef { Id = "OrangeAccent", Bg = Color.FromRgb(0xFF, 0x98, 0x00), Fg = Black },
            new AccentDef { Id = "DeepOrangeAccent", Bg = Color.FromRgb(0xFF, 0x57, 0x22), Fg = White },
        };

        static ThemeManager _instance;

        string _accentId = SystemDefaultAccentId;
        double _fontScalingFactor = 1.0;
        ResourceDictionary _applied;

        public static ThemeManager Instance
        {
            get { return _instance ?? (_instance = new ThemeManager()); }
        }

        /// <summary>
        /// Until SetAccent is called the main accent follows the system theme and the alternate
        /// accents are empty dictionaries (no "AccentName").
        /// </summary>
        ThemeManager()
        {
            AltAccent1 = new ResourceDictionary();
            AltAccent2 = new ResourceDictionary();
            Apply();
        }

        /// <summary>
        /// Raised after the theme resources have been replaced.
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// The first alternate accent: "AccentName" (its id), "Accent_Color_Bg" and
        /// "Accent_Color_Fg".
        /// </summary>
        public ResourceDictionary AltAccent1 { get; private set; }

        /// <summary>
        /// The second alternate accent, like AltAccent1.
        /// </summary>
        public ResourceDictionary AltAccent2 { get; private set; }

        /// <summary>
        /// Every accent (not the system-default entry), base accents first; names come from
        /// LangExtension.GetString(id).
        /// </summary>
        public IEnumerable<AccentListItem> GetAccentList()
        {
            return Accents.Select(x => new AccentListItem
            {
                Id = x.Id,
                Name = LangExtension.GetString(x.Id),
                BgColor = x.Bg,
                FgColor = x.Fg,
                IsBase = x.IsBase,
            }).ToList();
        }

        /// <summary>
        /// accent1 is the main (base) accent, "SystemDefaultAccent" for the dark or white one that
        /// matches the system; an unknown id counts as the system default. accent2 and accent3 are
        /// the alternates; an unknown one gives an empty dictionary.
        /// </summary>
        public void SetAccent(string accent1, string accent2, string accent3)
        {
            _accentId = accent1 ?? SystemDefaultAccentId;
            AltAccent1 = CreateAltAccent(Find(accent2));
            AltAccent2 = CreateAltAccent(Find(accent3));
            Apply();
        }

        /// <summary>
        /// Font sizes in the theme (Font12, Font14, the dialog font) are multiplied by the
        /// factor; a factor that is not above zero is taken as 1.
        /// </summary>
        public void SetFontScalingFactor(double factor)
        {
            _fontScalingFactor = factor > 0 ? factor : 1.0;
            Apply();
        }

        static AccentDef Find(string id)
        {
            return Accents.FirstOrDefault(x => x.Id == id);
        }

        AccentDef MainAccent()
        {
            var accent = Find(_accentId);
            if (accent != null && accent.IsBase)
                return accent;
            return Find(WindowEx.IsSystemDarkTheme ? "DarkAccent" : "WhiteAccent");
        }

        static ResourceDictionary CreateAltAccent(AccentDef accent)
        {
            var dict = new ResourceDictionary();
            if (accent != null)
            {
                dict["AccentName"] = accent.Id;
                dict["Accent_Color_Bg"] = accent.Bg;
                dict["Accent_Color_Fg"] = accent.Fg;
            }
            return dict;
        }

        /// <summary>
        /// Builds the theme dictionary and swaps it into Application.Current.Resources; with no
        /// application yet, the next call applies it.
        /// </summary>
        void Apply()
        {
            var app = Application.Current;
            if (app == null)
                return;

            var theme = CreateTheme();
            var merged = app.Resources.MergedDictionaries;
            if (_applied != null)
                merged.Remove(_applied);
            merged.Add(theme);
            _applied = theme;

            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        ResourceDictionary CreateTheme()
        {
            var main = MainAccent();
            bool dark = Luminance(main.Bg) < 0.5;
            double f = _fontScalingFactor;

            var bg = main.Bg;
            var fg = main.Fg;
            var fg2 = Blend(fg, bg, 0.35);
            var red = dark ? Color.FromRgb(0xEF, 0x53, 0x50) : Color.FromRgb(0xD3, 0x2F, 0x2F);
            var green = dark ? Color.FromRgb(0x66, 0xBB, 0x6A) : Color.FromRgb(0x38, 0x8E, 0x3C);

            // The config buttons wear the first alternate accent; without one, a shade of the base.
            var alt = Find(AltAccent1["AccentName"] as string);
            var buttonBg = alt != null ? alt.Bg : Blend(bg, fg, 0.15);
            var buttonFg = alt != null ? alt.Fg : fg;

            var dict = new ResourceDictionary();
            dict["Accent_Color_Bg"] = bg;
            dict["Accent_Color_FgPrimary"] = fg;
            dict["Accent_Color_FgSecondary"] = fg2;
            dict["Accent_Color_FgRed"] = red;
            dict["Accent_Color_FgGreen"] = green;
            dict["Accent_Brush_FgRed"] = Brush(red);
            dict["Accent_Brush_FgGreen"] = Brush(green);
            dict["DimBrush"] = Brush(Blend(fg, bg, 0.75));
            dict["Font12"] = 12 * f;
            dict["Font14"] = 14 * f;

            var dialog = new Style(typeof(Window));
            dialog.Setters.Add(new Setter(Control.BackgroundProperty, Brush(bg)));
            dialog.Setters.Add(new Setter(Control.ForegroundProperty, Brush(fg)));
            dialog.Setters.Add(new Setter(Control.FontSizeProperty, 12 * f));
            dialog.Seal();
            dict["StyleDialogWindow"] = dialog;

            var button = new Style(typeof(Button));
            button.Setters.Add(new Setter(Control.BackgroundProperty, Brush(buttonBg)));
            button.Setters.Add(new Setter(Control.ForegroundProperty, Brush(buttonFg)));
            button.Setters.Add(new Setter(Control.BorderBrushProperty, Brush(Blend(buttonBg, fg, 0.2))));
            button.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 3, 8, 3)));
            button.Seal();
            dict["StyleConfigButton"] = button;

            return dict;
        }

        static SolidColorBrush Brush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// a moved the given share of the way towards b.
        /// </summary>
        static Color Blend(Color a, Color b, double share)
        {
            return Color.FromRgb(
                (byte)Math.Round(a.R + (b.R - a.R) * share),
                (byte)Math.Round(a.G + (b.G - a.G) * share),
                (byte)Math.Round(a.B + (b.B - a.B) * share));
        }

        static double Luminance(Color c)
        {
            return (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255.0;
        }
    }
}
