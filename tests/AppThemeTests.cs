/*
 * Checks that AppTheme.Apply swaps its static palette by theme name, with IsDark and the colours
 * following each of "light", "dark-red" and "dark-blue".
 */
using System.Drawing;
using Xunit;

namespace BraraVio.Tests
{
    public class AppThemeTests
    {
        [Fact]
        public void ApplySwitchesPalettesAndFallsBackToDark()
        {
            AppTheme.Apply("light");
            Assert.False(AppTheme.IsDark);
            Assert.Equal(Color.FromArgb(245, 245, 250), AppTheme.BgPrimary);

            AppTheme.Apply("dark-red");
            Assert.True(AppTheme.IsDark);
            Assert.Equal(Color.FromArgb(230, 130, 80), AppTheme.AccentOrange);

            AppTheme.Apply("dark-blue");
            Assert.True(AppTheme.IsDark);
            Assert.Equal(Color.FromArgb(10, 16, 30), AppTheme.BgPrimary);

            AppTheme.Apply("light");
            Assert.Equal(Color.FromArgb(100, 180, 255), AppTheme.AccentBlue);
            AppTheme.Apply("dark-red");
            // "Light" does not match "light", so Apply falls back to the dark palette: IsDark is
            // true and the background is (18, 18, 24), not dark-blue's.
            AppTheme.Apply("Light");
            Assert.True(AppTheme.IsDark);
            Assert.Equal(Color.FromArgb(18, 18, 24), AppTheme.BgPrimary);
            Assert.Equal(Color.LimeGreen, AppTheme.StatusActive);
        }
    }
}
