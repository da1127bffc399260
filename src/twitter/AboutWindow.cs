/*
 * An about window whose close request hides it instead, so the same instance can be shown again.
 * Clicking one of its hyperlinks opens that link's address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Diagnostics;

using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        public void HideWindow(Object sender, System.ComponentModel.CancelEventArgs ev)
        {
            AboutWindow window = sender as AboutWindow;
            if (null != window)
            {
                window.Visibility = Visibility.Hidden;
            }

            // The close is cancelled even when the sender is not an AboutWindow, so the window
            // object is never closed here.
            ev.Cancel = true;
        }

        private void ContributorButtonClick(Object sender, RoutedEventArgs e)
        {
            Hyperlink source = e.Source as Hyperlink;
            if (null != source)
            {
                // Process.Start with a URL hands it to the shell's default handler. Marking the
                // event handled stops it from bubbling further.
                Process.Start(new ProcessStartInfo(source.NavigateUri.AbsoluteUri));

                e.Handled = true;
            }
        }
    }
}
