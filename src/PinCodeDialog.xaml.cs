/*
 * A dialog that shows and returns PinCode, the text box contents. Clicking button1 closes it with
 * a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ScomberWPF
{
    /// <summary>
    /// PinCodeDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PinCodeDialog : Window
    {
        public String PinCode {
            get { return textBox1.Text; }
            set { textBox1.Text = value; }
        }

        public PinCodeDialog()
        {
            InitializeComponent();
        }

        private void button1_Click(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true. The caller then reads PinCode.
            this.DialogResult = true;
        }
    }
}
