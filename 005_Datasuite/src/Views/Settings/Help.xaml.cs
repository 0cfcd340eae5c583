/*
 * Loads the XAML of the Help view; no other logic here.
 */
namespace Datasuite.Views.Settings
{
    public partial class Help
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
