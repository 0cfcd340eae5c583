using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.Entities.Calculations.CalculationModels
{
    /// <summary>
    /// A channel calculation with typed parameters, read from and written back to its stored form
    /// (<see cref="MeasurementFileFormatChannelCalculation"/>).
    /// </summary>
    public abstract class ChannelCalculationModelBase
    {
        private readonly CalculationType _calculationType;

        /// <param name="calculationType">What the model computes.</param>
        /// <param name="resultChannel">The produced channel of a new calculation.</param>
        /// <param name="calculation">The stored calculation to read, or null for a new one.</param>
        /// <param name="channels">The channels to choose from (with their user names), or null for the catalogue.</param>
        protected ChannelCalculationModelBase(CalculationType calculationType, ChannelInfo resultChannel,
            MeasurementFileFormatChannelCalculation calculation, IEnumerable<ChannelInfo> channels)
        {
            _calculationType = calculationType;
            Channels = channels?.ToList() ?? ChannelInfo.GetChannels().ToList();
            ChannelInfo = calculation?.ChannelInfo ?? resultChannel;
            if (calculation?.CalculationParameters != null)
                Read(calculation.CalculationParameters);
        }

        /// <summary>The channel the calculation produces.</summary>
        public ChannelInfo ChannelInfo { get; set; }

        /// <summary>The channels a parameter may name.</summary>
        public IReadOnlyList<ChannelInfo> Channels { get; }

        /// <summary>The stored form of the calculation.</summary>
        public MeasurementFileFormatChannelCalculation GetBase()
        {
            var parameters = new Dictionary<CalculationParameter, string>();
            Write(parameters);
            return new MeasurementFileFormatChannelCalculation
            {
                CalculationTypeId = (int)_calculationType,
                ChannelInfo = ChannelInfo,
                CalculationParameters = parameters
            };
        }

        protected abstract void Read(Dictionary<CalculationParameter, string> parameters);

        protected abstract void Write(Dictionary<CalculationParameter, string> parameters);

        protected static double ReadDouble(Dictionary<CalculationParameter, string> parameters, CalculationParameter key, double fallback) =>
            parameters.TryGetValue(key, out var text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        protected static bool ReadBool(Dictionary<CalculationParameter, string> parameters, CalculationParameter key) =>
            parameters.TryGetValue(key, out var text) && bool.TryParse(text, out var value) && value;

        protected static DateTime? ReadDate(Dictionary<CalculationParameter, string> parameters, CalculationParameter key) =>
            parameters.TryGetValue(key, out var text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : (DateTime?)null;

        /// <summary>The channel whose id is stored under the key, taken from <see cref="Channels"/> when there.</summary>
        protected ChannelInfo ReadChannel(Dictionary<CalculationParameter, string> parameters, CalculationParameter key)
        {
            if (!parameters.TryGetValue(key, out var text) || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                return null;
            return Channels.FirstOrDefault(x => x?.MeasurementDefinitionId == id) ?? ChannelInfo.GetChannelInfo(id);
        }

        protected static void WriteDouble(Dictionary<CalculationParameter, string> parameters, CalculationParameter key, double value) =>
            parameters[key] = value.ToString("R", CultureInfo.InvariantCulture);

        protected static void WriteDate(Dictionary<CalculationParameter, string> parameters, CalculationParameter key, DateTime? value)
        {
            if (value.HasValue)
                parameters[key] = value.Value.ToString("o", CultureInfo.InvariantCulture);
        }

        protected static void WriteChannel(Dictionary<CalculationParameter, string> parameters, CalculationParameter key, ChannelInfo channel)
        {
            if (channel != null)
                parameters[key] = channel.MeasurementDefinitionId.ToString(CultureInfo.InvariantCulture);
        }

        protected static ChannelInfo ResultChannel(ChannelType type) => ChannelInfo.GetChannelInfo((int)type);

        protected static ChannelInfo ResultChannel(string name, Units.UnitType unitType) =>
            new ChannelInfo { ChannelType = ChannelType.None, Name = name, Description = name, UnitType = unitType };
    }
}
