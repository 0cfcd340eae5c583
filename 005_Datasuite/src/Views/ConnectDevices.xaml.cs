using System.Windows;
using Datasuite.ViewModels;

namespace Datasuite.Views
{
    public partial class ConnectDevices
    {
        public ConnectDevices()
        {
            InitializeComponent();
        }

        // A port row's buttons pass its search status to the view model's state change methods.
        private void SearchPort_Click(object sender, RoutedEventArgs e)
        {
            ((ConnectDevicesViewModel)DataContext).ExecuteStateChangeToSearching(((FrameworkElement)sender).DataContext);
        }

        private void StopPort_Click(object sender, RoutedEventArgs e)
        {
            ((ConnectDevicesViewModel)DataContext).ExecuteStateChangeToStopping(((FrameworkElement)sender).DataContext);
        }
    }
}
