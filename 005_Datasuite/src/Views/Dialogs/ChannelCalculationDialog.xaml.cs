/*
 * Loads the XAML of the ChannelCalculationDialog view; nothing else here.
 */
namespace Datasuite.Views.Dialogs
{
    public partial class ChannelCalculationDialog
    {
        public ChannelCalculationDialog()
        {
            InitializeComponent();
        }
    }
}
