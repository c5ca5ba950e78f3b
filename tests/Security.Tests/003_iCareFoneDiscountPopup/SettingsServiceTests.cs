/*
 * Checks the settings service that stores, in a JSON file under the user's AppData folder, when
 * the card-flip animation was last shown, and the popup view model that consults it. Values are
 * written through one SettingsService and read through a new one, so they must pass through the
 * file, not instance state. The file's earlier content is captured when the instance is built and
 * put back in Dispose, or the file is deleted if there was none.
 */
using System;
using System.IO;
using System.Windows;
using iCareFone.DiscountPopup.Services;
using iCareFone.DiscountPopup.ViewModels;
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
        /// <summary>
        /// Null means no file existed, so Dispose deletes the one the tests create.
        /// </summary>
        private readonly string _saved = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;

        public SettingsServiceTests() => WpfTypeLoad.Allow();

        public void Dispose()
        {
            // File.Delete does not throw when the file is already absent.
            if (_saved == null) File.Delete(FilePath);
            else File.WriteAllText(FilePath, _saved);
        }

        [Fact]
        public void LastAnimationTimeRoundTripsThroughTheFile()
        {
            // A fixed date long past: it must read back to the second, and being over a day old it
            // allows the animation.
            var shown = new DateTime(2026, 1, 2, 3, 4, 5);
            new SettingsService().SetLastAnimationTime(shown);

            var reader = new SettingsService();
            Assert.Equal(shown, reader.GetLastAnimationTime());
            Assert.True(reader.ShouldShowAnimation());
            // One hour ago is within the day, so the animation must not show.
            new SettingsService().SetLastAnimationTime(DateTime.Now.AddHours(-1));
            Assert.False(new SettingsService().ShouldShowAnimation());
        }

        [Fact]
        public void TheCardFlipIsAllowedFromTheFirstLoadAndThenNotAgainForADay()
        {
            // As at each start: MainWindow resets the time, then the window and the control's
            // OnLoaded both run the popup's WindowLoadedCommand.
            new SettingsService().ResetAnimationSettings();
            var popup = new DiscountPopupViewModel(localizationService: new NoLanguage());
            // Running the command twice copies both callers at one start; the first enables the
            // animation and records the time, and the second must not turn it off.
            popup.WindowLoadedCommand.Execute(null);
            popup.WindowLoadedCommand.Execute(null);

            Assert.True(popup.AnimationState.ShowAnimation);
            Assert.False(new SettingsService().ShouldShowAnimation());
            // A second popup on the same day finds the recorded time and does not animate.
            var nextPopup = new DiscountPopupViewModel(localizationService: new NoLanguage());
            nextPopup.WindowLoadedCommand.Execute(null);
            Assert.False(nextPopup.AnimationState.ShowAnimation);
        }

        /// <summary>The default localization service reads WPF resources, which Mono has not.</summary>
        private sealed class NoLanguage : ILocalizationService
        {
            public string CurrentLanguage => "en-US";
            public event EventHandler LanguageChanged { add { } remove { } }
            public void SetLanguage(string languageCode) { }
            /// <summary>
            /// Returning the key itself means no text lookup can fail.
            /// </summary>
            public string GetString(string key) => key;
            public string GetString(string key, params object[] args) => key;
            public ResourceDictionary GetCurrentLanguageResourceDictionary() => null;
        }

        [Fact]
        public void ResetOnAFreshInstanceDropsOnlyTheAnimationTime()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // The time in slash format next to an unrelated member that the reset must keep.
            File.WriteAllText(FilePath, "{\"LastAnimationTime\":\"2026/01/02 03:04:05\",\"Other\":\"kept\"}");

            new SettingsService().ResetAnimationSettings();

            Assert.Null(new SettingsService().GetLastAnimationTime());
            Assert.Contains("\"Other\":\"kept\"", File.ReadAllText(FilePath));
        }
    }
}
