/*
 * Loads the XAML of the DeviceCalibration view; no other logic here.
 */
namespace Datasuite.Views.Calibration
{
    public partial class DeviceCalibration
    {
        public DeviceCalibration()
        {
            InitializeComponent();
        }
    }
}
