using System.Windows;

namespace FT8XXXOnOffTester
{
    /// <summary>
    /// The application; it opens MainWindow at start.
    /// </summary>
    public partial class App : Application
    {
    }
}
