/*
 * Loads the XAML of the DeviceInfoConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class DeviceInfoConfiguration
    {
        public DeviceInfoConfiguration()
        {
            InitializeComponent();
        }
    }
}
