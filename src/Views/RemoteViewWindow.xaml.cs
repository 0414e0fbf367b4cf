/*
 * Disposes the window's data context after closing, when that context implements IDisposable;
 * otherwise nothing happens.
 */
namespace garvafen.Views
{
    using System;
    using System.Windows;

    public partial class RemoteViewWindow : Window
    {
        public RemoteViewWindow()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            (this.DataContext as IDisposable)?.Dispose();
        }
    }
}
