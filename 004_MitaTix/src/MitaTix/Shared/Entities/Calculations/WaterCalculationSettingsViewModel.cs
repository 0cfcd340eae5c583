namespace MitaTix.Shared.Entities.Calculations
{
    /// <summary>Settings of the three water calculations of a pair of pressure series.</summary>
    public class WaterCalculationSettingsViewModel
    {
        /// <summary>Medium density, kg/m³.</summary>
        public double Density { get; set; } = 998.2;

        /// <summary>Gravity, m/s².</summary>
        public double Gravity { get; set; } = 9.80665;

        public WaterCalculationPartSettings HeightCalculationSettings { get; set; } = new WaterCalculationPartSettings();

        public WaterCalculationPartSettings DepthCalculationSettings { get; set; } = new WaterCalculationPartSettings();

        public WaterCalculationPartSettings HeightAboveSeeLevelCalculationSettings { get; set; } = new WaterCalculationPartSettings();
    }

    /// <summary>
    /// One water calculation: P1 hydrostatic and P2 barometric channel id (null: none), A height
    /// of the wellhead above sea in m, B installation length in m, Offset in m.
    /// </summary>
    public class WaterCalculationPartSettings
    {
        public double? P1 { get; set; }

        public double? P2 { get; set; }

        public double? A { get; set; }

        public double? B { get; set; }

        public double? Offset { get; set; }
    }
}
