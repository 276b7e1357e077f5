using System;
using System.Windows;
using System.Windows.Controls;

namespace BelveNex.SMC.GUI
{
    /// <summary>Dialog window hosting one control; the control's buttons set DialogResult.</summary>
    public class PresentationWindow : Window
    {
        public PresentationWindow(UserControl HostedControl)
        {
            Content = HostedControl;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }

    /// <summary>Layout and buttons shared by the dialogs and the controls hosted in them.</summary>
    internal static class DialogParts
    {
        /// <summary>Stacks the items above a right-aligned row of the buttons.</summary>
        public static StackPanel Layout(UIElement[] Items, params Button[] Buttons)
        {
            StackPanel Row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (Button Item in Buttons)
            {
                Row.Children.Add(Item);
            }
            StackPanel Panel = new StackPanel { Margin = new Thickness(10) };
            foreach (UIElement Item in Items)
            {
                Panel.Children.Add(Item);
            }
            Panel.Children.Add(Row);
            return Panel;
        }

        /// <summary>A button that runs OnClick, then closes its window with Result as the DialogResult.</summary>
        public static Button CloseButton(string Caption, bool Result, Action OnClick = null)
        {
            Button Item = new Button { Content = Caption, MinWidth = 75, Margin = new Thickness(5, 10, 0, 0) };
            Item.Click += (Sender, e) =>
            {
                if (OnClick != null)
                {
                    OnClick();
                }
                Window.GetWindow(Item).DialogResult = Result;
            };
            return Item;
        }

        public static TextBlock Message(string Value)
        {
            return new TextBlock { Text = Value, TextWrapping = TextWrapping.Wrap, MaxWidth = 450, Margin = new Thickness(0, 0, 0, 5) };
        }
    }
}
