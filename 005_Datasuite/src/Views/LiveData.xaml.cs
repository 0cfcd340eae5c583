/*
 * Loads the XAML of the LiveData view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class LiveData
    {
        public LiveData()
        {
            InitializeComponent();
        }
    }
}
