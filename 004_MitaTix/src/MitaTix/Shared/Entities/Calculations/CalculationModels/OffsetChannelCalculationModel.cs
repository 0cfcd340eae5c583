using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>
    /// A channel shifted by a constant. The offset is in the unit the user works in (the current
    /// unit of the channel's quantity); the produced channel has the quantity of the source.
    /// </summary>
    public class OffsetChannelCalculationModel : ChannelCalculationModelBase
    {
        private ChannelInfo _sourceChannel;

        public OffsetChannelCalculationModel(IEnumerable<ChannelInfo> channels)
            : this(null, channels)
        {
        }

        public OffsetChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation)
            : this(calculation, null)
        {
        }

        public OffsetChannelCalculationModel(MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
            : base(CalculationType.Offset, ResultChannel("Offset", UnitType.Unknown), calculation, channels)
        {
        }

        /// <summary>The channel that is shifted.</summary>
        public ChannelInfo SourceChannel
        {
            get => _sourceChannel;
            set
            {
                _sourceChannel = value;
                if (value != null && ChannelInfo != null)
                    ChannelInfo.UnitType = value.UnitType;
            }
        }

        public double Offset { get; set; }

        protected override void Read(Dictionary<CalculationParameter, string> parameters)
        {
            SourceChannel = ReadChannel(parameters, CalculationParameter.SourceChannel);
            Offset = ReadDouble(parameters, CalculationParameter.Offset, Offset);
        }

        protected override void Write(Dictionary<CalculationParameter, string> parameters)
        {
            WriteChannel(parameters, CalculationParameter.SourceChannel, SourceChannel);
            WriteDouble(parameters, CalculationParameter.Offset, Offset);
        }
    }
}
