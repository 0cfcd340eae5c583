/*
 * Loads the XAML of the Convert view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class Convert
    {
        public Convert()
        {
            InitializeComponent();
        }
    }
}
