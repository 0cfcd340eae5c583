/*
 * Implements IValidationErrorMessages with getters that read a resource string on every access, so
 * configuration models such as DeviceInfoConfigModel get whatever text the resources hold at that
 * moment.
 */
using Datasuite.Properties;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
// ReSharper disable InheritdocConsiderUsage

namespace Datasuite.ViewModels.DeviceConfig.ValidationMessages
{
    /// <summary>
    /// Injection class so configuration validation messages are translated properly
    /// </summary>
    public class ValidationErrorMessages : IValidationErrorMessages
    {
        /// <summary>
        /// Several of these texts use the same resource keys as EventValidationMessages, so editing
        /// one resource changes the message in both.
        /// </summary>
        public string IntervalMustBeBiggerThanZero => Resources.Validation_IntervalMustBeBigger0;

        public string IntervalMustBeShorterThan => Resources.Validation_IntervalMustBeShorterThan18h12m16s;

        public string MeasurementsForAverageBetween1And255 => Resources.Validation_MeasurementsForAverageMustBeBetween1And255;

        public string MeasurementsForAverageMustBeSmallerThanInterval => Resources.Validation_MeasurementsForAverageMustBeSmallerThanInterval;

        public string SecondaryIntervalCantBeActivatedWhileEventActive => Resources.Validation_SecondaryIntervalCantBeActiveWhileEvent;
        public string ActivateAtLeastOneChannel => Resources.Validation_AChannelMustBeActive;

        /// <summary>
        /// The numeric limit appears only in the name and the text; nothing here enforces it.
        /// </summary>
        public string DeviceNameMustBeShorterThan64Chars => Resources.Validation_DeviceNameMustBeShorter64;

        public string DeviceCommentMustBeShorterThan384Chars => Resources.Validation_DeviceCommentMustBeShorter384;

        public string DensityMustBeBiggerThanZero => Resources.Validation_DensityMustBeBiggerZero;

        public string GravityMustBeBiggerThanZero => Resources.Validation_GravityMustBeBiggerZero;

        public string UnknownCalculationType => Resources.Validation_UnknownCalculationType;

        public string SelectACalculationType => Resources.Validation_SelectACalculationType;
        
        public string BarometricChannelMustBeDifferent => Resources.Validation_BarometricChannelMustBeDifferent;

        public string ConductivityRangeOutOfBounds => Resources.Validation_InvalidConductivityRange;

        /// <summary>
        /// No bounds appear in the name; any bounds the user sees come from the resource text
        /// alone.
        /// </summary>
        public string GainMustBeBetween => Resources.Validation_GainMustBeBetween;
    }
}
