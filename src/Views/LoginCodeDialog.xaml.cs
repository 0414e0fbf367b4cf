/*
 * Setting DialogResult closes the dialog and makes ShowDialog return true for OK and false for
 * Cancel.
 */
namespace garvafen.Views
{
    using System.Windows;

    public partial class LoginCodeDialog : Window
    {
        public LoginCodeDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
