using System.Configuration;
using System.Globalization;
using Datasuite.Properties;
using Xunit;

namespace Datasuite.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void CulturesWithNoUserValueReadAsInvariantSoTheFirstRunCapturesTheSystemCultures()
        {
            // A store with no user value hands back each property's default, as on a first run;
            // App.SetCultures takes its first-run branch on InvariantCulture.
            var settings = new Settings();
            foreach (var name in new[] { nameof(Settings.FormatCulture), nameof(Settings.LanguageCulture) })
            {
                Assert.Equal(CultureInfo.InvariantCulture, new SettingsPropertyValue(settings.Properties[name]).PropertyValue);
            }
        }
    }
}
