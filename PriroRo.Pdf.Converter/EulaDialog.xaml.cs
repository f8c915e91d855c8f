/*
 * Window whose button click sets DialogResult to true, which closes it and returns true to the
 * ShowDialog caller.
 */
using System;
using System.Windows;

namespace PriroRo.Pdf.Converter
{
    public partial class EulaDialog : Window
    {
        public EulaDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
