using System;
using System.Windows;

namespace OSDWidget
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // The OSD that App hides and shows on lock, unlock, suspend and resume.
        public static MainWindow Instance;

        // The settings window, created hidden with the OSD and shown from its right-click menu.
        public PreferenceWindow PreferenceWindow { get; }

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            PreferenceWindow = new PreferenceWindow();
        }

        private void Preferences_Click(object sender, RoutedEventArgs e)
        {
            PreferenceWindow.Show();
        }

        // The hidden settings window would keep the process, and its mutex, alive.
        private void Window_Closed(object sender, EventArgs e)
        {
            ((App)Application.Current).minimizeApp();
        }
    }
}
