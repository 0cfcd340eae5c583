/*
 * Holds the string keys under which screens are registered with the navigation service and looked
 * up by it. Each key equals its constant's own name through nameof.
 */
namespace Datasuite.Views.Navigation
{
    /// <summary>
    /// The keys under which the screens are registered for navigation.
    /// </summary>
    public static class ViewTypes
    {
        /// <summary>
        /// nameof(Start) gives "Start", so renaming a constant also changes its key, and any code
        /// that writes a key as literal text then no longer matches. MainWindow switches to this
        /// key when it is created.
        /// </summary>
        public const string Start = nameof(Start);
        public const string ConnectDevices = nameof(ConnectDevices);
        public const string LiveData = nameof(LiveData);
        public const string ProgramDevice = nameof(ProgramDevice);
        public const string ChooseDataRecord = nameof(ChooseDataRecord);
        public const string Visualize = nameof(Visualize);
        public const string Report = nameof(Report);
        public const string Export = nameof(Export);
        public const string Convert = nameof(Convert);
        public const string Settings = nameof(Settings);
        public const string ReadData = nameof(ReadData);
        public const string Help = nameof(Help);
        public const string ReleaseNotes = nameof(ReleaseNotes);
        public const string DeviceInfoConfiguration = nameof(DeviceInfoConfiguration);
        public const string WaterConfiguration = nameof(WaterConfiguration);
        public const string DeviceTimeConfiguration = nameof(DeviceTimeConfiguration);
        public const string GeneralRecordingConfiguration = nameof(GeneralRecordingConfiguration);
        public const string IntervalRecordingConfiguration = nameof(IntervalRecordingConfiguration);
        public const string EventRecordingConfiguration = nameof(EventRecordingConfiguration);
        public const string ConductivityConfiguration = nameof(ConductivityConfiguration);
        public const string CalibrationConfiguration = nameof(CalibrationConfiguration);
    }
}
