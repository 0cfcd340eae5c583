using System.Collections.Generic;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;

namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>
    /// A calculated channel stored with a record: the calculation (a CalculationType number), its
    /// parameters as invariant-culture text, and the channel it produces.
    /// </summary>
    public class MeasurementFileFormatChannelCalculation
    {
        public int CalculationTypeId { get; set; }

        public ChannelInfo ChannelInfo { get; set; }

        public Dictionary<CalculationParameter, string> CalculationParameters { get; set; } = new Dictionary<CalculationParameter, string>();
    }
}
