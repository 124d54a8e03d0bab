using System.ComponentModel;
using System.Windows;

namespace OSDWidget
{
    /// <summary>
    /// Interaction logic for PreferenceWindow.xaml
    /// </summary>
    public partial class PreferenceWindow : Window
    {
        public PreferenceWindow()
        {
            InitializeComponent();
        }

        // Hidden instead of closed: App sets its Visibility at every lock and unlock, and a
        // closed window cannot be shown again.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
