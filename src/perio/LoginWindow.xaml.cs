using System;
using System.Windows;

namespace FT8XXXOnOffTester.perio
{
    /// <summary>
    /// Asks for the password of the loaded settings. Closing it without the right password shuts
    /// the application down.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private FileScriptParser configSetting;
        private bool isPasswordRight = false;

        internal LoginWindow(FileScriptParser config)
        {
            InitializeComponent();
            configSetting = config;
        }

        /// <summary>
        /// With no password set, the window closes as soon as it is shown.
        /// </summary>
        void LoginWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!configSetting.HasPassword)
            {
                isPasswordRight = true;
                this.Close();
                return;
            }
            passwordBox.Focus();
        }

        void LoginClick(object sender, RoutedEventArgs e)
        {
            if (passwordBox.Password == configSetting.PasswordString)
            {
                isPasswordRight = true;
                this.Close();
                return;
            }
            loginHint.Text = "Wrong password, please try again:";
            passwordBox.Clear();
            passwordBox.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!isPasswordRight)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
