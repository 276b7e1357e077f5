/*
 * Builds the login window in code from DialogParts. It exposes what was typed through read-only
 * properties that read the controls directly, so a caller reads Username, Password and
 * RememberAuthentication after ShowDialog returns.
 */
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
            // A null user name shows as an empty box.
            m_UsernameBox.Text = Username ?? string.Empty;
            Button okButton = DialogParts.CloseButton("OK", true);
            Button cancelButton = DialogParts.CloseButton("Cancel", false);
            // Enter presses OK and Escape presses Cancel, and Cancel closes the window with
            // DialogResult false.
            okButton.IsDefault = true;
            cancelButton.IsCancel = true;
            Content = DialogParts.Layout(new UIElement[] { new Label() { Content = "User name" }, m_UsernameBox, new Label() { Content = "Password" }, m_PasswordBox, m_RememberBox },
                okButton, cancelButton);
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
            // IsChecked is a nullable bool and only true counts, so null reads as not remembered.
            get { return m_RememberBox.IsChecked == true; }
        }
    }
}
