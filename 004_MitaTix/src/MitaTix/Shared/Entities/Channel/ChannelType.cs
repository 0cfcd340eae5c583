namespace MitaTix.Shared.Entities.Channel
{
    /// <summary>
    /// A channel. The number is the measurement definition id stored in records
    /// (MeasurementDefinitionsInBody), so numbers never change. The name is the default display
    /// name of the channel.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>An empty place in a channel list.</summary>
        None = 0,

        // Channels of the loggers (the device numbers them itself, see 002's GarvizaProtocol). The
        // water pressures are 2, 3 and 15, in the order the compensation dialog prefers them.
        P1 = 2,
        P2 = 3,
        T = 1,
        TOB1 = 4,
        TOB2 = 5,
        P1_P2 = 15,
        ConTc = 10,
        ConRaw = 11,
        Voltage = 20,

        // Water level computed in the device (calculation E, F, G).
        mH20_E = 30,
        mH20_F = 31,
        mH20_G = 32,

        // Pressure channels the device derives itself.
        CompensatedChannel = 40,
        PtcDrift = 41,
        DifferentialPressureG = 42,

        // Inputs of the remote transmission units.
        Input101Relative = 101,
        Input102BaroRelativ = 102,
        Input103Barometric = 103,
        BarometricTempComp = 104,
        Input101CompensatedRelative = 105,

        // Series computed from other channels.
        WaterLevel = 200,
        WaterDepth = 201,
        WaterLevelOverSea = 202,
        StoredVolume = 210,
        StoredMass = 211,
        TankLevel = 212,
        FlowNoCalc = 220,
        FlowVNotch = 221,
        FlowParshall = 222,
        DischargeHedstrom = 230,
        DischargeParshallStandard = 231,
        DischargeParshall = 232,
        DischargeVNotch = 233,
        DischargeSutro = 234,

        /// <summary>The time column.</summary>
        DATE = 900,

        /// <summary>A channel the device has but this program does not read.</summary>
        NotSupported = 901,

        /// <summary>The "no channel selected" entry of channel choices.</summary>
        NoChannel = 902
    }
}
