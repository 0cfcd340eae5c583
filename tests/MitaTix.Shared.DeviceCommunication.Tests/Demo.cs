/*
 * Builds demo devices that answer from memory text files placed next to the test binaries, and
 * supplies validation messages whose text is their own property name. Tests call Device with one
 * of the three file constants. The chosen file picks the DeviceInfo, and its path is resolved
 * against the application base directory, so the file must be copied to the test output.
 */
using System;
using System.IO;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.Entities.Communication.DemoDevices;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.Tests
{
    /// <summary>Devices on the demo memory files, and validation texts that name themselves.</summary>
    internal static class Demo
    {
        public const string LeoRecord = "DemoLeoRecordMemory.txt";
        public const string Dcx22 = "DemoDCX22Memory.txt";
        public const string Gsm2 = "DemoGSM2Memory.txt";

        /// <summary>
        /// Any file other than LeoRecord or Gsm2 gets the third info, so Dcx22 and any unknown name
        /// share it. The address defaults to 250; ReadingTests shows that address 7 gets no answer
        /// and times out.
        /// </summary>
        public static IDevice Device(string memoryFile = LeoRecord, byte address = 250)
        {
            var info = memoryFile == LeoRecord ? DeviceInfo.GetInfo(10, 2) : memoryFile == Gsm2 ? DeviceInfo.GetInfo(100, 2) : DeviceInfo.GetInfo(5, 5);
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, memoryFile);
            return new Device("REC-DEMODevice", info, new DemoDevice(memoryFile, path), true) { Address = address };
        }
    }

    /// <summary>
    /// Each text equals its property name, so a test can compare a reported error with nameof of
    /// the rule.
    /// </summary>
    internal class Messages : IValidationErrorMessages
    {
        public string IntervalMustBeBiggerThanZero => nameof(IntervalMustBeBiggerThanZero);
        public string IntervalMustBeShorterThan => nameof(IntervalMustBeShorterThan);
        public string MeasurementsForAverageBetween1And255 => nameof(MeasurementsForAverageBetween1And255);
        public string MeasurementsForAverageMustBeSmallerThanInterval => nameof(MeasurementsForAverageMustBeSmallerThanInterval);
        public string SecondaryIntervalCantBeActivatedWhileEventActive => nameof(SecondaryIntervalCantBeActivatedWhileEventActive);
        public string ActivateAtLeastOneChannel => nameof(ActivateAtLeastOneChannel);
        public string DeviceNameMustBeShorterThan64Chars => nameof(DeviceNameMustBeShorterThan64Chars);
        public string DeviceCommentMustBeShorterThan384Chars => nameof(DeviceCommentMustBeShorterThan384Chars);
        public string DensityMustBeBiggerThanZero => nameof(DensityMustBeBiggerThanZero);
        public string GravityMustBeBiggerThanZero => nameof(GravityMustBeBiggerThanZero);
        public string UnknownCalculationType => nameof(UnknownCalculationType);
        public string SelectACalculationType => nameof(SelectACalculationType);
        public string BarometricChannelMustBeDifferent => nameof(BarometricChannelMustBeDifferent);
        public string ConductivityRangeOutOfBounds => nameof(ConductivityRangeOutOfBounds);
        public string GainMustBeBetween => nameof(GainMustBeBetween);
    }
}
