/*
 * Loads the XAML of the ReadMemoryDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class ReadMemoryDialog
    {
        public ReadMemoryDialog()
        {
            InitializeComponent();
        }
    }
}
