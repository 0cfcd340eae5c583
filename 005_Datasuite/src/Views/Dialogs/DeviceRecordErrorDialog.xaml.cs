/*
 * Loads the XAML of the DeviceRecordErrorDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class DeviceRecordErrorDialog
    {
        public DeviceRecordErrorDialog()
        {
            InitializeComponent();
        }
    }
}
