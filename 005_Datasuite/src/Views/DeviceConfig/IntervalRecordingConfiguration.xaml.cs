/*
 * Loads the XAML of the IntervalRecordingConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class IntervalRecordingConfiguration
    {
        public IntervalRecordingConfiguration()
        {
            InitializeComponent();
        }
    }
}
