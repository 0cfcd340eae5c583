/*
 * Checks which pressure channel the compensation dialog preselects for a record whose body holds
 * P1 and T channels, calling the private preset method by reflection on an instance made with the
 * parameterless constructor.
 */
using System.Reflection;
using Datasuite.ViewModels.Dialogs;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using Xunit;

namespace Datasuite.Tests
{
    public class CompensationTests
    {
        [Fact]
        public void CompensationDialogPresetsP1AsTheWaterPressureOfAP1AndTRecord()
        {
            // The dialog's full constructor needs WPF's collection view, so its preset rule is called by itself.
            var record = new MeasurementFileFormat { Header = new MeasurementFileFormatHeader { MeasurementDefinitionsInBody = new[] { (int)ChannelType.P1, (int)ChannelType.T } } };
            // GetMethod returns null if no non-public instance method has this name, and Invoke
            // below would then throw. Invoke returns the int boxed, and Equal compares it with the
            // boxed P1 number.
            var preferred = typeof(CompensationViewModel).GetMethod("GetPreferredPressureChannel", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal((int)ChannelType.P1, preferred.Invoke(new CompensationViewModel(), new object[] { record }));
        }
    }
}
