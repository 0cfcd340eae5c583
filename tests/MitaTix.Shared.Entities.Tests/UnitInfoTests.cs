/*
 * Checks conversion between base values and the current unit, which UnitInfo holds as global state
 * per unit type. The finally block resets temperature and pressure to the first unit of each list,
 * so other tests see that unit.
 */
using System.Linq;
using MitaTix.Shared.Entities.Units;
using Xunit;

namespace MitaTix.Shared.Entities.Tests
{
    public class UnitInfoTests
    {
        [Fact]
        public void ValuesConvertToAndFromTheCurrentUnitIncludingACustomOne()
        {
            try
            {
                // Before any change, the current pressure unit leaves 2.5 unchanged.
                Assert.Equal(2.5, UnitInfo.BaseToCurrent(2.5, UnitType.Pressure));

                UnitInfo.SetCurrentUnit(UnitInfo.GetUnits(UnitType.Temperature).Single(x => x.ShortName == "°F"));
                // 100 °C × 1.8 + 32 = 212 °F, and CurrentToBase inverts it back to 100.
                Assert.Equal(212, UnitInfo.BaseToCurrent(100, UnitType.Temperature), 9);
                Assert.Equal(100, UnitInfo.CurrentToBase(212, UnitType.Temperature), 9);

                UnitInfo.SetCurrentUnit(new UnitInfo("Feet of water", "ftH2O", UnitType.Pressure, 33.4553, 0, false));
                // The fourth constructor argument scales the value: 0.5 × 33.4553 = 16.72765.
                Assert.Equal(16.72765, UnitInfo.BaseToCurrent(0.5, UnitType.Pressure), 9);
                Assert.Equal(0.5, UnitInfo.CurrentToBase(16.72765, UnitType.Pressure), 9);
                Assert.Contains(UnitInfo.CurrentUnits(), x => x.ShortName == "ftH2O");
            }
            finally
            {
                UnitInfo.SetCurrentUnit(UnitInfo.GetUnits(UnitType.Temperature)[0]);
                UnitInfo.SetCurrentUnit(UnitInfo.GetUnits(UnitType.Pressure)[0]);
            }
        }
    }
}
