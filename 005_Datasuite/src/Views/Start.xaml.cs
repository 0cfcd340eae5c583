/*
 * Loads the XAML of the Start view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class Start
    {
        public Start()
        {
            InitializeComponent();
        }
    }
}
