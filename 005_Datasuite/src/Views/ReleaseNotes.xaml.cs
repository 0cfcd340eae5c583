/*
 * Loads the XAML of the ReleaseNotes view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class ReleaseNotes
    {
        public ReleaseNotes()
        {
            InitializeComponent();
        }
    }
}
