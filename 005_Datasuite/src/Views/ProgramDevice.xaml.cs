/*
 * Loads the XAML of the ProgramDevice view; no other logic here.
 */
namespace Datasuite.Views
{
    public partial class ProgramDevice
    {
        public ProgramDevice()
        {
            InitializeComponent();
        }
    }
}
