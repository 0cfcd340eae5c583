using System.Windows;
using Datasuite.ViewModels;
using Datasuite.Views.Navigation;

namespace Datasuite.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // The shell starts the main view model: tools, demo devices and the device-change hook.
            var viewModel = (MainViewModel)DataContext;
            viewModel.Initialize();
            Loaded += (sender, e) => viewModel.OnLoaded();
            Unloaded += (sender, e) => viewModel.OnUnloaded();
            ((ViewsNavigation)FindResource("Navigation")).SwitchCommand.Execute(ViewTypes.Start);
        }

        /// <summary>
        /// Restores a minimized window and puts it in front of the other windows.
        /// </summary>
        public void BringToForeground()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Show();
            Activate();
            Topmost = true;
            Topmost = false;
            Focus();
        }
    }
}
