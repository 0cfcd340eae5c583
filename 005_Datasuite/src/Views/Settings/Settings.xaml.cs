/*
 * Loads the XAML of the Settings view; no other logic here.
 */
namespace Datasuite.Views.Settings
{
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
