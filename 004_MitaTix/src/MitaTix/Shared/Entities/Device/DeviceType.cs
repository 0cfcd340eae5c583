namespace MitaTix.Shared.Entities.Device
{
    /// <summary>A device model.</summary>
    public enum DeviceType
    {
        Unknown = 0,

        // Loggers
        LeoRecord = 1,
        Leo5 = 2,
        DCX22 = 3,
        DCX18ECO = 4,
        DCX22AA = 5,
        DCX_CTD = 6,

        // Interface converters between computer and bus
        K114 = 10,
        K114_BT = 11,

        // Remote transmission units
        GSM1 = 20,
        GSM2 = 21,
        GSM3 = 22,
        ARC1 = 23,
        ARC1_lora = 24,
        ADT1 = 25,
        ADT1_cellular = 26,

        // Sensors read through a remote transmission unit
        LEO2 = 40,
        DIOR = 41,
        DCX_22 = 42,
        PR_46 = 43,
        PAA_36XW = 44,
        PA_46 = 45,
        PA_46X = 46
    }
}
