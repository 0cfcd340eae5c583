/*
 * Loads the XAML of the StartDemoModeDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class StartDemoModeDialog
    {
        public StartDemoModeDialog()
        {
            InitializeComponent();
        }
    }
}
