/*
 * Loads the XAML of the NewEventDialog view; nothing else here.
 */
namespace Datasuite.Views.DeviceConfig
{
    public partial class NewEventDialog
    {
        public NewEventDialog()
        {
            InitializeComponent();
        }
    }
}
