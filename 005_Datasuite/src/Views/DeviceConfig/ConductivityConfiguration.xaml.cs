/*
 * Loads the XAML of the ConductivityConfiguration view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class ConductivityConfiguration
    {
        public ConductivityConfiguration()
        {
            InitializeComponent();
        }
    }
}
