using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BelveNex.SMC.GUI
{
    /// <summary>
    /// Asks for the password of a protected task file. It is called from worker threads, so it is a plain class
    /// that shows its window on an STA thread of its own.
    /// </summary>
    public class PasswordDialog
    {
        /// <summary>The password entered; empty when the dialog was cancelled.</summary>
        public string Password { get; private set; }

        public void ShowDialog()
        {
            Thread DialogThread = new Thread(ShowWindow);
            DialogThread.SetApartmentState(ApartmentState.STA);
            DialogThread.Start();
            DialogThread.Join();
        }

        private void ShowWindow()
        {
            PasswordBox Box = new PasswordBox { MinWidth = 250 };
            Window Dialog = new Window
            {
                Title = "Password Required",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = DialogParts.Layout(new UIElement[] { DialogParts.Message("This task file is password protected. Enter its password:"), Box },
                    DialogParts.CloseButton("OK", true), DialogParts.CloseButton("Cancel", false))
            };
            Dialog.Loaded += (Sender, e) => Box.Focus();
            Password = Dialog.ShowDialog() == true ? Box.Password : string.Empty;
        }
    }
}
