/*
 * Loads the XAML of the StopRecordDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class StopRecordDialog
    {
        public StopRecordDialog()
        {
            InitializeComponent();
        }
    }
}
