/*
 * Loads the XAML of the ReadData view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class ReadData
    {
        public ReadData()
        {
            InitializeComponent();
        }
    }
}
