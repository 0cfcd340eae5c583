/*
 * Loads the XAML of the ConfirmableMessageDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class ConfirmableMessageDialog
    {
        public ConfirmableMessageDialog()
        {
            InitializeComponent();
        }
    }
}
