/*
 * Loads the XAML of the SendLogfilesDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class SendLogfilesDialog
    {
        public SendLogfilesDialog()
        {
            InitializeComponent();
        }
    }
}
