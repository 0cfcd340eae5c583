/*
 * Loads the XAML of the DeleteRecordsDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class DeleteRecordsDialog
    {
        public DeleteRecordsDialog()
        {
            InitializeComponent();
        }
    }
}
