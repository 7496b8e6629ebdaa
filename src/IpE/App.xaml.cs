/*
 * Starts the application: the constructor loads its XAML, and launch creates and shows the main
 * window.
 */
using Microsoft.UI.Xaml;

namespace IpE
{
    public partial class App : Application
    {
        private Window m_window;

        public App()
        {
            InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            m_window = new MainWindow();
            m_window.Activate();
        }
    }
}
