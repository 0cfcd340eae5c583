using System;

namespace MitaTix.Shared.Entities.Calculations
{
    public static class CalculationTypeInfo
    {
        /// <summary>The calculation of a stored CalculationTypeId; Unknown for an id this program does not know.</summary>
        public static CalculationType GetCalculationType(int calculationTypeId) =>
            Enum.IsDefined(typeof(CalculationType), calculationTypeId) ? (CalculationType)calculationTypeId : CalculationType.Unknown;
    }
}
