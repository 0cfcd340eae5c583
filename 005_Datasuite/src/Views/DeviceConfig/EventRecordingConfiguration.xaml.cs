/*
 * Loads the XAML of the EventRecordingConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class EventRecordingConfiguration
    {
        public EventRecordingConfiguration()
        {
            InitializeComponent();
        }
    }
}
