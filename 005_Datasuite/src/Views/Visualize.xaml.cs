/*
 * Loads the XAML of the Visualize view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class Visualize
    {
        public Visualize()
        {
            InitializeComponent();
        }
    }
}
