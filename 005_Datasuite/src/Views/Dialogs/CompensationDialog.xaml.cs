/*
 * Loads the XAML of the CompensationDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class CompensationDialog
    {
        public CompensationDialog()
        {
            InitializeComponent();
        }
    }
}
