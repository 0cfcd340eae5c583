namespace MitaTix.Shared.Entities.Calculations
{
    /// <summary>The water calculation set in a device.</summary>
    public enum DeviceCalculationType
    {
        Unknown = 0,
        Depth = 1,
        Level = 2,
        LevelFlow = 3,
        FlowTabulatedFormWidth = 4,
        FlowTabulatedFormAngle = 5,
        FlowTheoreticalFormWidth = 6,

        /// <summary>No calculation chosen yet.</summary>
        SelectCalculationType = 99,

        /// <summary>Poleni's weir formula: flow from form width and wall height.</summary>
        OverflowPoleni = FlowTheoreticalFormWidth,

        /// <summary>Thomson's V-notch weir: flow from notch angle and wall height.</summary>
        OverflowThomson = FlowTabulatedFormAngle
    }
}
