using System.Windows;

namespace FT8XXXOnOffTester.perio
{
    /// <summary>
    /// Shown by MainWindow while results are being written.
    /// </summary>
    public partial class SavingLoadScreen : Window
    {
        public SavingLoadScreen()
        {
            InitializeComponent();
        }
    }
}
