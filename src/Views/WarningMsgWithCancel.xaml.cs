/*
 * A modal message box with OK and Cancel that shows the message text and an icon chosen by the
 * message type; the caller reads the choice from ShowDialog's result.
 */
namespace garvafen.Views
{
    using garvafen.Model;
    using System;
    using System.Windows;
    using System.Windows.Media.Imaging;

    public partial class WarningMsgWithCancel : Window
    {
        public WarningMsgWithCancel(WarningMsgWinType type, string message, Window owner)
        {
            InitializeComponent();
            // Owner keeps the box above the given window.
            this.Owner = owner;
            this.MessageText.Text = message;
            // OK picks msg_dlg_ok and Error picks msg_dlg_err; Warning, and any other value, falls
            // through to msg_dlg_warn.
            var image = type == WarningMsgWinType.OK ? "msg_dlg_ok" : type == WarningMsgWinType.Error ? "msg_dlg_err" : "msg_dlg_warn";
            this.TypeImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/" + image + ".png"));
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the box and makes ShowDialog return true, or false for
            // Cancel.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
