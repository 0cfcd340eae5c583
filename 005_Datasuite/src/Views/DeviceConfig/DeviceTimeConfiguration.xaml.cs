/*
 * Loads the XAML of the DeviceTimeConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class DeviceTimeConfiguration
    {
        public DeviceTimeConfiguration()
        {
            InitializeComponent();
        }
    }
}
