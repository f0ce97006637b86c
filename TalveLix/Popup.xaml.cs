/*
 * Shows a message in a window captioned with the supplied title.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for Popup.xaml
    /// </summary>
    public partial class Popup : Window
    {
        public Popup(string message, string title)
        {
            // Loads the XAML first, so the Message element exists before its text is set.
            InitializeComponent();
            Message.Text = message;
            Title = title;
        }
    }
}
