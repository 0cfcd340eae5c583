/*
 * Exposes each configuration validation error text as a read-only string property, one per rule:
 * intervals, averaging counts, channel selection, name and comment length, density, gravity,
 * calculation type, barometric channel, conductivity range and gain.
 */
namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels
{
	public interface IValidationErrorMessages
	{
		string IntervalMustBeBiggerThanZero { get; }
		string IntervalMustBeShorterThan { get; }
		string MeasurementsForAverageBetween1And255 { get; }
		string MeasurementsForAverageMustBeSmallerThanInterval { get; }
		string SecondaryIntervalCantBeActivatedWhileEventActive { get; }
		string ActivateAtLeastOneChannel { get; }
		string DeviceNameMustBeShorterThan64Chars { get; }
		string DeviceCommentMustBeShorterThan384Chars { get; }
		string DensityMustBeBiggerThanZero { get; }
		string GravityMustBeBiggerThanZero { get; }
		string UnknownCalculationType { get; }
		string SelectACalculationType { get; }
		string BarometricChannelMustBeDifferent { get; }
		string ConductivityRangeOutOfBounds { get; }
		string GainMustBeBetween { get; }
	}
}
