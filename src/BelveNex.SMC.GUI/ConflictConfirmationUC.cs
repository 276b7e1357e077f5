using System.Windows;
using System.Windows.Controls;

namespace BelveNex.SMC.GUI
{
    /// <summary>Yes/No question with an "apply to all" box; both answers close the host window with DialogResult true.</summary>
    public class ConflictConfirmationUC : UserControl
    {
        private CheckBox m_ApplyToAll = new CheckBox { Content = "Apply to all triggers", Margin = new Thickness(0, 5, 0, 0) };

        public bool IsYes { get; private set; }

        public bool ApplyToAll
        {
            get { return m_ApplyToAll.IsChecked == true; }
        }

        public ConflictConfirmationUC(string Message)
        {
            Content = DialogParts.Layout(new UIElement[] { DialogParts.Message(Message), m_ApplyToAll },
                DialogParts.CloseButton("Yes", true, () => IsYes = true), DialogParts.CloseButton("No", true, () => IsYes = false));
        }
    }
}
