/*
 * Loads the XAML of the RecordTableColumnsDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class RecordTableColumnsDialog
    {
        public RecordTableColumnsDialog()
        {
            InitializeComponent();
        }
    }
}
