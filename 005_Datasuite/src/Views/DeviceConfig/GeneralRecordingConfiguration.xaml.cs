/*
 * Loads the XAML of the GeneralRecordingConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class GeneralRecordingConfiguration
    {
        public GeneralRecordingConfiguration()
        {
            InitializeComponent();
        }
    }
}
