/*
 * Loads the XAML of the SyncDeviceTimeDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class SyncDeviceTimeDialog
    {
        public SyncDeviceTimeDialog()
        {
            InitializeComponent();
        }
    }
}
