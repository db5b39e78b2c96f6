/*
 * Holds the application's colour palette as static properties that can be rebuilt at runtime. The
 * static constructor applies the dark palette, so every colour has a value before any caller reads
 * it. Apply chooses one of four palettes by name and sets IsDark to match. Each palette method
 * assigns all twenty colour properties, either directly or through ApplyDefaultAccents, so
 * switching themes leaves nothing from the previous palette behind.
 */
using System.Drawing;

namespace BraraVio;

/// <summary>
/// Цветовая палитра.
/// Цвета меняются в рантайме через вызов Apply() — поэтому читающие места должны
/// брать значения каждый раз заново (не кешировать Color в полях на длительное время,
/// только на локальную переменную в рамках одной операции рисования/создания контрола).
/// </summary>
public static class AppTheme
{
    /// <summary>
    /// IsDark starts true to match the dark palette from the static constructor. Only the "light"
    /// branch of Apply sets it to false.
    /// </summary>
    public static bool IsDark { get; private set; } = true;

    public static Color BgPrimary    { get; private set; }
    public static Color BgSidebar    { get; private set; }
    public static Color BgContent    { get; private set; }
    public static Color BgCard       { get; private set; }
    public static Color BgInput      { get; private set; }
    public static Color BgHover      { get; private set; }
    public static Color Border       { get; private set; }
    public static Color BorderLight  { get; private set; }
    public static Color TextPrimary  { get; private set; }
    public static Color TextSecondary{ get; private set; }
    public static Color TextMuted    { get; private set; }
    public static Color BgButtonDanger { get; private set; }

    // Акцентные цвета
    public static Color AccentOrange { get; private set; }
    /// <summary>
    /// The dark-red and dark-blue palettes assign their own accent and status colours. Dark and
    /// light, and so the static constructor, set them through ApplyDefaultAccents.
    /// </summary>
    public static Color AccentBlue   { get; private set; }
    public static Color AccentGreen  { get; private set; }
    public static Color AccentRed    { get; private set; }
    public static Color AccentPurple { get; private set; }
    public static Color AccentGold   { get; private set; }

    public static Color StatusActive   { get; private set; }
    public static Color StatusInactive { get; private set; }


    /// <summary>
    /// This runs once, before the first access to any member, so readers never see default (empty)
    /// Color values.
    /// </summary>
    static AppTheme()
    {
        ApplyDark();
    }

    /// <summary>
    /// Names are matched exactly and case-sensitively. Any other value, including null, "Light" or
    /// an empty string, selects the dark palette with IsDark true.
    /// </summary>
    public static void Apply(string theme)
    {
        switch (theme)
        {
            case "light":
                IsDark = false;
                ApplyLight();
                break;
            case "dark-red":
                IsDark = true;
                ApplyDarkRed();
                break;
            case "dark-blue":
                IsDark = true;
                ApplyDarkBlue();
                break;
            default:
                IsDark = true;
                ApplyDark();
                break;
        }
    }


    // ---------- Тёмная ----------
    private static void ApplyDark()
    {
        // In the dark palettes BgPrimary and BgSidebar are given the same value. Only the light
        // palette gives the sidebar its own shade.
        BgPrimary     = Color.FromArgb(18, 18, 24);
        BgSidebar     = Color.FromArgb(18, 18, 24);
        BgContent     = Color.FromArgb(30, 30, 30);
        BgCard        = Color.FromArgb(36, 36, 46);
        BgInput       = Color.FromArgb(40, 40, 52);
        BgHover       = Color.FromArgb(30, 30, 42);
        Border        = Color.FromArgb(38, 38, 50);
        BorderLight   = Color.FromArgb(50, 50, 65);
        TextPrimary   = Color.White;
        TextSecondary = Color.FromArgb(130, 130, 150);
        TextMuted     = Color.FromArgb(80, 80, 100);
        BgButtonDanger = Color.FromArgb(80, 50, 50);
        // This call must come last in the method. Dark sets only the twelve background, border,
        // text and danger colours itself and relies on this for the eight accent and status
        // colours.
        ApplyDefaultAccents();
    }

    // ---------- Акценты тёмной и светлой ----------
    private static void ApplyDefaultAccents()
    {
        // BgButtonDanger is left out here because it differs between dark and light, so each
        // caller assigns it before the call. Adding a new colour property means adding it to this
        // method or to every palette method, otherwise it keeps the value from the previous theme.
        AccentOrange  = Color.FromArgb(255, 165, 0);
        AccentBlue    = Color.FromArgb(100, 180, 255);
        AccentGreen   = Color.FromArgb(100, 200, 100);
        AccentRed     = Color.FromArgb(200, 100, 100);
        AccentPurple  = Color.FromArgb(180, 130, 220);
        AccentGold    = Color.FromArgb(210, 160, 60);
        StatusActive   = Color.LimeGreen;
        StatusInactive = Color.Gray;
    }

    // ---------- Тёмно-красная ----------
    private static void ApplyDarkRed()
    {
        // This palette does not call ApplyDefaultAccents. All twenty properties are assigned in
        // this method, including the accent, status and danger colours.
        BgPrimary     = Color.FromArgb(22, 12, 16);
        BgSidebar     = Color.FromArgb(22, 12, 16);
        BgContent     = Color.FromArgb(32, 18, 24);
        BgCard        = Color.FromArgb(40, 20, 28);
        BgInput       = Color.FromArgb(48, 24, 34);
        BgHover       = Color.FromArgb(56, 30, 42);
        Border        = Color.FromArgb(70, 30, 40);
        BorderLight   = Color.FromArgb(90, 40, 54);
        TextPrimary   = Color.FromArgb(255, 240, 240);
        TextSecondary = Color.FromArgb(200, 160, 170);
        TextMuted     = Color.FromArgb(120, 90, 100);
        AccentOrange  = Color.FromArgb(230, 130, 80);
        AccentBlue    = Color.FromArgb(140, 190, 255);
        AccentGreen   = Color.FromArgb(130, 210, 130);
        AccentRed     = Color.FromArgb(220, 90, 90);
        AccentPurple  = Color.FromArgb(200, 120, 170);
        AccentGold    = Color.FromArgb(215, 150, 80);
        StatusActive   = Color.FromArgb(120, 220, 140);
        StatusInactive = Color.FromArgb(90, 70, 80);
        BgButtonDanger = Color.FromArgb(110, 40, 50);
    }

    // ---------- Тёмно-синяя ----------
    private static void ApplyDarkBlue()
    {
        // Like dark-red, this palette assigns every colour directly, so changes to the default
        // accents do not reach it.
        BgPrimary     = Color.FromArgb(10, 16, 30);
        BgSidebar     = Color.FromArgb(10, 16, 30);
        BgContent     = Color.FromArgb(18, 26, 44);
        BgCard        = Color.FromArgb(24, 32, 52);
        BgInput       = Color.FromArgb(28, 38, 60);
        BgHover       = Color.FromArgb(32, 44, 70);
        Border        = Color.FromArgb(40, 54, 80);
        BorderLight   = Color.FromArgb(56, 76, 110);
        TextPrimary   = Color.FromArgb(235, 242, 255);
        TextSecondary = Color.FromArgb(170, 190, 220);
        TextMuted     = Color.FromArgb(110, 130, 160);
        AccentOrange  = Color.FromArgb(245, 160, 90);
        AccentBlue    = Color.FromArgb(90, 180, 255);
        AccentGreen   = Color.FromArgb(120, 210, 150);
        AccentRed     = Color.FromArgb(210, 110, 120);
        AccentPurple  = Color.FromArgb(170, 140, 230);
        AccentGold    = Color.FromArgb(220, 180, 90);
        StatusActive   = Color.FromArgb(110, 220, 150);
        StatusInactive = Color.FromArgb(90, 100, 130);
        BgButtonDanger = Color.FromArgb(70, 36, 48);
    }

    // ---------- Светлая ----------
    private static void ApplyLight()
    {
        // Background values are near white and text values are dark, the reverse of the dark
        // palettes. The shared accents from ApplyDefaultAccents are used on both backgrounds.
        BgPrimary     = Color.FromArgb(245, 245, 250);
        BgSidebar     = Color.FromArgb(240, 240, 248);
        BgContent     = Color.FromArgb(250, 250, 255);
        BgCard        = Color.FromArgb(255, 255, 255);
        BgInput       = Color.FromArgb(235, 235, 245);
        BgHover       = Color.FromArgb(230, 230, 240);
        Border        = Color.FromArgb(210, 210, 225);
        BorderLight   = Color.FromArgb(220, 220, 235);
        TextPrimary   = Color.FromArgb(30, 30, 40);
        TextSecondary = Color.FromArgb(100, 100, 120);
        TextMuted     = Color.FromArgb(150, 150, 170);
        BgButtonDanger = Color.FromArgb(220, 180, 180);
        ApplyDefaultAccents();
    }
}
