/*
 * Lists the device models and gives each a display name through TypeNames.Name, which holds one
 * entry for each of the 24 enum members. The members take implicit values from 0, so Unknown is
 * the default of an unset TypeName.
 */
using System.Collections.Generic;

namespace Garviza.IO.Devices.Types
{
    /// <summary>The device models DeviceFactory tells apart by class and group.</summary>
    public enum TypeName
    {
        /// <summary>
        /// Members are numbered by position, so inserting one before the end changes the value of
        /// every later member.
        /// </summary>
        Unknown,
        S30X,
        S30X2,
        DCX_CTD,
        DCX22,
        DCX18ECO,
        DCX22AA,
        LeoRecord,
        LEO1_2,
        LEO1x,
        LEO3,
        ECO1,
        Leo5,
        LeoTorronix,
        LeoJalvovia,
        LeoBelnelin,
        Lex1,
        dV_2,
        dV_2PS,
        dV_2_Radtke,
        dV_2PP,
        Castello,
        K114,
        K114_BT
    }

    /// <summary>Display names of the device models.</summary>
    public static class TypeNames
    {
        /// <summary>
        /// The indexer throws KeyNotFoundException for any number cast to TypeName that is not a
        /// member, so a member added to the enum needs an entry here too.
        /// </summary>
        public static readonly Dictionary<TypeName, string> Name = new Dictionary<TypeName, string>
        {
            {TypeName.Unknown, "Unknown"},
            {TypeName.S30X, "S-30X"},
            {TypeName.S30X2, "S-30X2"},
            {TypeName.DCX_CTD, "DCX-CTD"},
            {TypeName.DCX22, "DCX-22"},
            {TypeName.DCX18ECO, "DCX-18 ECO"},
            {TypeName.DCX22AA, "DCX-22 AA"},
            {TypeName.LeoRecord, "LEO Record"},
            {TypeName.LEO1_2, "LEO 1/2"},
            {TypeName.LEO1x, "LEO 1x"},
            {TypeName.LEO3, "LEO 3"},
            {TypeName.ECO1, "ECO 1"},
            {TypeName.Leo5, "LEO 5"},
            {TypeName.LeoTorronix, "LEO Torronix"},
            {TypeName.LeoJalvovia, "LEO Jalvovia"},
            {TypeName.LeoBelnelin, "LEO Belnelin"},
            {TypeName.Lex1, "LEX 1"},
            {TypeName.dV_2, "dV-2"},
            {TypeName.dV_2PS, "dV-2 PS"},
            {TypeName.dV_2_Radtke, "dV-2 Radtke"},
            {TypeName.dV_2PP, "dV-22 PP"},
            {TypeName.Castello, "Castello"},
            {TypeName.K114, "K114"},
            {TypeName.K114_BT, "K114 BT"}
        };
    }
}
