/*
 * Forwards the settings window's focus and closing events to commands on its SettingViewModel.
 * Each command runs only when its CanExecute allows it. DataContext must already be a
 * SettingViewModel when any handler fires, as App sets it.
 */
namespace garvafen.Views
{
    using garvafen.ViewModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if DataContext is some other type.
        /// </summary>
        private SettingViewModel ViewModel
        {
            get { return (SettingViewModel)this.DataContext; }
        }

        private void DisplayedName_GotFocus(object sender, RoutedEventArgs e)
        {
            Run(this.ViewModel.NotifyFocusedReceived, null);
        }

        private void DisplayedName_LostFocus(object sender, RoutedEventArgs e)
        {
            Run(this.ViewModel.NotifyFocusedLost, null);
        }

        private void TabConferencing_GotFocus(object sender, RoutedEventArgs e)
        {
            Run(this.ViewModel.NotifyTabConferencingFocusedReceived, null);
        }

        private void TabAbout_GotFocus(object sender, RoutedEventArgs e)
        {
            Run(this.ViewModel.NotifyTabAboutFocusedReceived, null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The command gets the CancelEventArgs, and setting its Cancel property keeps the
            // window open.
            Run(this.ViewModel.ClosingCommand, e);
        }

        /// <summary>
        /// The same parameter goes to CanExecute and to Execute, so the command checks exactly the
        /// value it then acts on.
        /// </summary>
        private static void Run(ICommand command, object parameter)
        {
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
