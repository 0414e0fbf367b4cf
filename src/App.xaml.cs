/*
 * Starts the app by showing the settings window as the main window, then the remote view window,
 * then the login code dialog modally over the settings window. It also handles two messenger
 * messages that concern the whole app. HandleMessage is registered before any window exists. It
 * raises the settings view model's UpgradeState on the UI thread when an update is announced, and
 * it deletes a downloaded file whose path arrives behind a GCHandle. Closing the settings window
 * sends a CloseMainWindow boolean message to other listeners.
 */
namespace garvafen
{
    using garvafen.Model;
    using garvafen.ViewModel;
    using garvafen.Views;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Opens the settings window as the main window, the remote view and the login code dialog,
    /// and handles the messages that concern the whole application.
    /// </summary>
    public partial class App : Application
    {
        private SettingViewModel settingViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<NotificationMessage>(this, HandleMessage);

            this.settingViewModel = new SettingViewModel();
            var settingWindow = new SettingWindow() { DataContext = this.settingViewModel };
            settingWindow.Closed += (sender, args) => MyBeamOpClient.SendNotificationMessage(true, "CloseMainWindow", NotificationMessage.eMsgType.eBoolean);
            this.MainWindow = settingWindow;
            settingWindow.Show();

            var remoteViewWindowViewModel = new RemoteViewWindowViewModel();
            remoteViewWindowViewModel.Initialize(string.Empty);
            new RemoteViewWindow() { DataContext = remoteViewWindowViewModel }.Show();

            // ShowDialog blocks until the dialog closes, so OnStartup returns only after the login
            // code dialog is dismissed; Owner keeps the dialog above the settings window.
            new LoginCodeDialog() { DataContext = new LoginCodeDialogViewModel(), Owner = settingWindow }.ShowDialog();
        }

        private void HandleMessage(NotificationMessage msgobj)
        {
            switch (msgobj.MsgName)
            {
                case "UpdateAvailable":
                    // Dispatcher.Invoke runs the increment on the UI thread and waits for it to
                    // finish, because the message may be sent from another thread.
                    this.Dispatcher.Invoke(new Action(() => this.settingViewModel.UpgradeState++));
                    break;
                case "DeleteDownloadedFile":
                    // The sender frees the handle once Send returns, so the path has to be read
                    // here, inside the handler, and not kept for later.
                    var path = (string)((GCHandle)msgobj.MsgContent).Target;
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    break;
            }
        }
    }
}
