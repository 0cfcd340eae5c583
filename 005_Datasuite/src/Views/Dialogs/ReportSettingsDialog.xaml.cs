/*
 * Loads the XAML of the ReportSettingsDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class ReportSettingsDialog
    {
        public ReportSettingsDialog()
        {
            InitializeComponent();
        }
    }
}
