using System.Windows;
using System.Windows.Controls;

namespace BelveNex.SMC.GUI
{
    /// <summary>
    /// Asks for the user name and password of a connection; OK closes it with DialogResult true.
    /// </summary>
    public class LoginDialog : Window
    {
        private TextBox m_UsernameBox = new TextBox();
        private PasswordBox m_PasswordBox = new PasswordBox();
        private CheckBox m_RememberBox = new CheckBox() { Content = "Remember" };

        public LoginDialog(string Host, string Username)
        {
            Title = Host;
            SizeToContent = SizeToContent.WidthAndHeight;
            m_UsernameBox.Text = Username ?? string.Empty;
            Button okButton = new Button() { Content = "OK", IsDefault = true };
            okButton.Click += (sender, e) => DialogResult = true;
            Button cancelButton = new Button() { Content = "Cancel", IsCancel = true };
            StackPanel panel = new StackPanel() { Margin = new Thickness(10) };
            panel.Children.Add(new Label() { Content = "User name" });
            panel.Children.Add(m_UsernameBox);
            panel.Children.Add(new Label() { Content = "Password" });
            panel.Children.Add(m_PasswordBox);
            panel.Children.Add(m_RememberBox);
            panel.Children.Add(okButton);
            panel.Children.Add(cancelButton);
            Content = panel;
        }

        public string Username
        {
            get { return m_UsernameBox.Text; }
        }

        public string Password
        {
            get { return m_PasswordBox.Password; }
        }

        public bool RememberAuthentication
        {
            get { return m_RememberBox.IsChecked == true; }
        }
    }
}
