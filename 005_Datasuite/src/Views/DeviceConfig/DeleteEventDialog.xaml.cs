/*
 * Loads the XAML of the DeleteEventDialog view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class DeleteEventDialog
    {
        public DeleteEventDialog()
        {
            InitializeComponent();
        }
    }
}
