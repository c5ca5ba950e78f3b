using System;
using System.IO;
using iCareFone.DiscountPopup.Services;
using Xunit;

namespace Security.Tests.DiscountPopup
{
    /// <summary>
    /// %APPDATA%\iCareFone\discount_settings.json; the file found before a test is put back after it.
    /// </summary>
    public class SettingsServiceTests : IDisposable
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iCareFone", "discount_settings.json");
        private readonly string _saved = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;

        public void Dispose()
        {
            if (_saved == null) File.Delete(FilePath);
            else File.WriteAllText(FilePath, _saved);
        }

        [Fact]
        public void LastAnimationTimeRoundTripsThroughTheFile()
        {
            var shown = new DateTime(2026, 1, 2, 3, 4, 5);
            new SettingsService().SetLastAnimationTime(shown);

            var reader = new SettingsService();
            Assert.Equal(shown, reader.GetLastAnimationTime());
            Assert.True(reader.ShouldShowAnimation());
            new SettingsService().SetLastAnimationTime(DateTime.Now.AddHours(-1));
            Assert.False(new SettingsService().ShouldShowAnimation());
        }

        [Fact]
        public void ResetOnAFreshInstanceDropsOnlyTheAnimationTime()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, "{\"LastAnimationTime\":\"2026/01/02 03:04:05\",\"Other\":\"kept\"}");

            new SettingsService().ResetAnimationSettings();

            Assert.Null(new SettingsService().GetLastAnimationTime());
            Assert.Contains("\"Other\":\"kept\"", File.ReadAllText(FilePath));
        }
    }
}
