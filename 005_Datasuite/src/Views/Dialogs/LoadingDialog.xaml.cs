/*
 * Loads the XAML of the LoadingDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class LoadingDialog
    {
        public LoadingDialog()
        {
            InitializeComponent();
        }
    }
}
