/*
 * Loads the XAML of the ChooseDataRecord view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class ChooseDataRecord
    {
        public ChooseDataRecord()
        {
            InitializeComponent();
        }
    }
}
