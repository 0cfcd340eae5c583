/*
 * Loads the XAML of the WaterConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class WaterConfiguration
    {
        public WaterConfiguration()
        {
            InitializeComponent();
        }
    }
}
