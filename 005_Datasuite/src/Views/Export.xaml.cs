/*
 * Loads the XAML of the Export view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class Export
    {
        public Export()
        {
            InitializeComponent();
        }
    }
}
