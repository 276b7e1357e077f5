using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelveNex.SMC.GUI
{
    /// <summary>Shows a heading and a list of lines; Continue or Cancel closes the host window.</summary>
    public class WarningListViewUC : UserControl
    {
        private TextBlock m_Title = DialogParts.Message(null);
        private ListBox m_List = new ListBox { MaxHeight = 300 };

        public List<string> ErrorMessageList { get; set; }

        public string ErrorMessageTitle
        {
            get { return m_Title.Text; }
            set { m_Title.Text = value; }
        }

        public WarningListViewUC()
        {
            // Callers fill the list after construction, so it is bound when the control is shown.
            Loaded += (Sender, e) => m_List.ItemsSource = ErrorMessageList;
            Content = DialogParts.Layout(new UIElement[] { m_Title, m_List }, DialogParts.CloseButton("Continue", true), DialogParts.CloseButton("Cancel", false));
        }
    }
}
