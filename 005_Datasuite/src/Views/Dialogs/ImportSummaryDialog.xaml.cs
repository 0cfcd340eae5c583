/*
 * Loads the XAML of the ImportSummaryDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class ImportSummaryDialog
    {
        public ImportSummaryDialog()
        {
            InitializeComponent();
        }
    }
}
