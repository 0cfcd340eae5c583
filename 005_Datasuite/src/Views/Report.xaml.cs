/*
 * Loads the XAML of the Report view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class Report
    {
        public Report()
        {
            InitializeComponent();
        }
    }
}
