/*
 * Runs the settings window. It loads saved preferences into bindable properties, writes each
 * change back to the application settings, and drives two download flows: an app update and a
 * conferencing driver installer. The constructor subscribes OnSettingViewModelPropertyChanged to
 * the class's own PropertyChanged event, so every setter below passes through one switch that
 * persists values and reacts to tab changes. The update flow runs ChkUpdate_Execute → CheckOTA or
 * DownloadOTA → OTADownloadDataCompleted → CheckOTADownload → OTASilentUpgrade, while a timer
 * polls the network. The driver flow runs DownloadAndInstall_Execute → CheckVC plus
 * DownloadVCAppDriver → VCDownloadDataCompleted → CheckVCDownload, and its button label doubles as
 * the flow's state. OnClosing reads ChkUpdateEnabled and ChkVCUpdateEnabled to ask before a
 * running download is abandoned.
 */
using garvafen.Model;
using garvafen.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
namespace garvafen.ViewModel
{
    /// <summary>
    /// Calls GetValue and SetValue for DisplayedNameFocused, so ViewModelBase must supply
    /// DependencyObject behaviour as well as the OnPropertyChanged and OnPropertyChangedExt helpers
    /// used by every setter.
    /// </summary>
    class SettingViewModel : ViewModelBase, INotifyPropertyChanged
    {
        #region FIELDS
        private static readonly object _lock = new object();
        /// <summary>
        /// Registered with SettingViewModel as owner and a default of false. It backs
        /// DisplayedNameFocused, which lives in the dependency property store rather than in a
        /// plain field.
        /// </summary>
        public static readonly DependencyProperty DisplayedNameFocusedProperty =
            DependencyProperty.Register("DisplayedNameFocused", typeof(bool), typeof(SettingViewModel), new PropertyMetadata(false));
        /// <summary>
        /// Pack URIs for the check-update button's normal and pressed images. They only seed the
        /// two image-source fields further down, which stay bindable.
        /// </summary>
        private static readonly string CheckUpdateButtonActiveSource = "/DalviLio App;component/Resources/setting_tab_about_check_update.png";
        private static readonly string CheckUpdateButtonClickSource = "/DalviLio App;component/Resources/setting_tab_about_check_update_click.png";
        /// <summary>
        /// Runs in the field initializer, before the constructor body. Unlike TryParseResource, a
        /// missing key here is not caught, so FindResource throws while the view model is being
        /// built.
        /// </summary>
        private readonly string _versionText = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_VERSION");
        /// <summary>
        /// Status icons that are paired with a WarningMsgWinType. Each block that sets
        /// UpdateMsgType or UpdateVCMsgType also picks the matching one of these three images.
        /// </summary>
        private static string msg_dlg_warn = "/DalviLio App;component/Resources/msg_dlg_warn.png";
        private static string msg_dlg_ok = "/DalviLio App;component/Resources/msg_dlg_ok.png";
        private static string msg_dlg_error = "/DalviLio App;component/Resources/msg_dlg_err.png";

        private string _updateMsgTypeImgSource;
        /// <summary>
        /// Backing field of MutePCAudio, exposed publicly. Writing it directly skips
        /// OnPropertyChanged, so the value is neither shown to bindings nor saved to settings.
        /// </summary>
        public bool _mutePCAudio;
        /// <summary>
        /// Raw bytes of the last finished update download. They are kept so that OnClosing can hand
        /// them to CheckOTADownload again if the user decides to stay.
        /// </summary>
        private byte[] _downloadData;
        /// <summary>
        /// Set to true in OTADownloadDataCompleted before verification starts. CheckOTADownload
        /// sets it back to false once it begins writing the package, so OnClosing re-runs
        /// verification only for data that has not yet been installed.
        /// </summary>
        private bool _downloadOTAComplete;

        /// <summary>
        /// Mirror of SelectedIndex cast to the enum. The SelectedIndex handler keeps it in sync, so
        /// tab order must match the enum's numeric values.
        /// </summary>
        private SettingTabColor _tab_color = SettingTabColor.Tab_General;
        private int _index;
        private string _versionHistory;
        /// <summary>
        /// The value itself is never read. Any assignment raises a change, and the handler turns
        /// that into TriggerUpgradeState.
        /// </summary>
        private int _upgradestate;
        private string _checkUpdate;
        private string _tabGeneral;
        private string _tabFavorite;
        private string _tabAbout;
        private string _dispNametextWaterMark;
        private string _settingDispName;
        private string _chkUpdateActiveImageSource = CheckUpdateButtonActiveSource;
        private string _chkUpdateClickImageSource = CheckUpdateButtonClickSource;
        private bool _startProjection;
        private bool _closeToTray;
        private string _startProjectionString;
        private string _mutePCAudioString;
        private string _closeToTrayString;
        private string _displayedName;
        private string _appinfoText;
        private string _updateMsg;
        private bool _isNormalInstalledVersion = true;
        private bool _isUpdateStatusVisible = false;
        private WarningMsgWinType _updateMsgType;
        /// <summary>
        /// The four conferencing-tab panels. Each block that changes them sets all four and leaves
        /// just one Visible: info, error, progress or complete.
        /// </summary>
        private Visibility _DownloadProgressBarVisible = Visibility.Collapsed;
        private Visibility _DownloadErrorVisible = Visibility.Collapsed;
        private Visibility _ConferencingInfoVisible = Visibility.Visible;
        private Visibility _DownloadCompleteVisible = Visibility.Collapsed;
        private bool _isOTAProgressBarVisible = false;
        private int _downloadProgressValue = 0;
        private int _vcappdriverdownloadProgressValue = 0;
        /// <summary>
        /// Separate clients for the update package and the driver installer. Each is created fresh
        /// when its download starts and is disposed on cancel, on failure or in OnClosing.
        /// </summary>
        private MyWebClient myWebClient;
        private MyWebClient myVCClient;
        private bool _clearTextVisible;
        /// <summary>
        /// False while the update download is in flight. OnClosing reads false as "update running"
        /// and asks before closing.
        /// </summary>
        private bool _chkUpdateEnabled = true;
        /// <summary>
        /// Same role for the driver download. DownloadVCAppDriver sets it to false and
        /// CheckVCDownload sets it back to true.
        /// </summary>
        private bool _chkVCUpdateEnabled = true;
        private string _startupAudioStatusString;
        private string _tab_conferencing;
        private string _tab_conferencing_title;
        private string _tab_conferencing_title_complete;
        private string _tab_conferencing_download_install;
        private string _tab_conferencing_info;
        private string _updateVCMsg;
        private string _updateVCMsgTypeImgSource;
        private WarningMsgWinType _updateVCMsgType;

        /// <summary>
        /// Read from application settings once per instance. The CheckVC reachability probe and the
        /// actual download in DownloadVCAppDriver both use this one address.
        /// </summary>
        private string downloadVCUri = Properties.Settings.Default.downloadVCUri;
        private byte[] _downloadVCData;
        /// <summary>
        /// True once the driver bytes have arrived. The SelectedIndex handler needs both this flag
        /// and the file on disk before it shows the install state.
        /// </summary>
        private bool _downloadVCComplete;
        private string _EnableVirtualSpeakerString;
        private bool _EnableVirtualSpeaker;
        private bool _vcOption;
        bool _startupAudioStatus = false;
        /// <summary>
        /// Created in DownloadOTA to poll the network every 5 seconds while the update downloads.
        /// It is stopped on network loss or when the download completes.
        /// </summary>
        System.Timers.Timer timer;

        #endregion

        #region For Command Bind

        /// <summary>
        /// When the display-name box gains focus with text in it, the clear button appears; an
        /// empty box leaves the button as it was.
        /// </summary>
        public void NotifyFocusedReceived_Execute()
        {
            if (!string.IsNullOrEmpty(SettingDispName))
            {
                ClearTextVisible = true;
            }
        }
        public bool NotifyFocusedReceived_CanExecute()
        {
            return true;
        }
        /// <summary>
        /// Every read of this property builds a new RelayCommand wrapping the two methods above;
        /// the same pattern repeats for each command below.
        /// </summary>
        public ICommand NotifyFocusedReceived
        {
            get
            {
                return new RelayCommand(NotifyFocusedReceived_Execute, NotifyFocusedReceived_CanExecute);
            }
        }

        /// <summary>
        /// Switching to the About tab refills an emptied name box with the machine name and hides
        /// the clear button. Setting SettingDispName also runs the handler, which stores and saves
        /// the name.
        /// </summary>
        public void NotifyTabAboutFocusedReceived_Execute()
        {
            if (string.IsNullOrEmpty(SettingDispName))
            {
                SettingDispName = Environment.MachineName;
            }
            ClearTextVisible = false;
        }
        public bool NotifyTabAboutFocusedReceived_CanExecute()
        {
            return true;
        }

        public ICommand NotifyTabAboutFocusedReceived
        {
            get
            {
                return new RelayCommand(NotifyTabAboutFocusedReceived_Execute, NotifyTabAboutFocusedReceived_CanExecute);
            }
        }

        /// <summary>
        /// Same refill-and-hide behaviour as the About tab handler, applied when the conferencing
        /// tab gets focus.
        /// </summary>
        public void NotifyTabConferencingFocusedReceived_Execute()
        {
            if (string.IsNullOrEmpty(SettingDispName))
            {
                SettingDispName = Environment.MachineName;
            }
            ClearTextVisible = false;
        }
        public bool NotifyTabConferencingFocusedReceived_CanExecute()
        {
            return true;
        }
        public ICommand NotifyTabConferencingFocusedReceived
        {
            get
            {
                return new RelayCommand(NotifyTabConferencingFocusedReceived_Execute, NotifyTabConferencingFocusedReceived_CanExecute);
            }
        }


        /// <summary>
        /// Same refill-and-hide behaviour, applied when the favourites tab gets focus.
        /// </summary>
        public void NotifyTabFavFocusedReceived_Execute()
        {
            if (string.IsNullOrEmpty(SettingDispName))
            {
                SettingDispName = Environment.MachineName;
            }
            ClearTextVisible = false;
        }
        public bool NotifyTabFavFocusedReceived_CanExecute()
        {
            return true;
        }
        public ICommand NotifyTabFavFocusedReceived
        {
            get
            {
                return new RelayCommand(NotifyTabFavFocusedReceived_Execute, NotifyTabFavFocusedReceived_CanExecute);
            }
        }

        /// <summary>
        /// Losing focus hides the clear button only when the box still has text. With an empty box,
        /// ClearTextVisible keeps whatever the SettingDispName handler last set.
        /// </summary>
        public void NotifyFocusedLost_Execute()
        {
            if (!string.IsNullOrEmpty(SettingDispName))
            {
                ClearTextVisible = false;
            }
        }
        public bool NotifyFocusedLost_CanExecute()
        {
            return true;
        }

        public ICommand NotifyFocusedLost
        {
            get
            {
                return new RelayCommand(NotifyFocusedLost_Execute, NotifyFocusedLost_CanExecute);
            }
        }

        /// <summary>
        /// Hands the fixed release-notes address to Process.Start so the system opens it.
        /// </summary>
        public void History_Execute()
        {
            System.Diagnostics.Process.Start("https://www.product.example/support/release_note");
        }
        /// <summary>
        /// Enabled only if that same fixed address passes IsValidUri, the check for an absolute
        /// http or https address.
        /// </summary>
        public bool History_CanExecute()
        {
            return IsValidUri("https://www.product.example/support/release_note");
        }
        public ICommand History
        {
            get
            {
                return new RelayCommand(History_Execute, History_CanExecute);
            }
        }

        /// <summary>
        /// Opens the licence agreement address the same way as History_Execute.
        /// </summary>
        public void Eula_Execute()
        {

            System.Diagnostics.Process.Start("https://docs.product.example/End_User_License_Agreement.htm");
        }
        public bool Eula_CanExecute()
        {
            return IsValidUri("https://docs.product.example/End_User_License_Agreement.htm");
        }
        public ICommand Eula
        {
            get
            {
                return new RelayCommand(Eula_Execute, Eula_CanExecute);
            }
        }

        public static bool IsValidUri(string uri)
        {
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                return false;
            Uri tmp;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out tmp))
                return false;
            return tmp.Scheme == Uri.UriSchemeHttp || tmp.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// One button both checks and upgrades. A result already at eOK from an earlier check goes
        /// straight to the download. Otherwise the check runs again, synchronously on the calling
        /// thread.
        /// </summary>
        public void ChkUpdate_Execute()
        {
            if (OTAManager.OTAResult == OTAManager.OtaResult.eOK)
            {
                DownloadOTA();
            }
            else
            {
                // The branches below read OTAManager.OTAResult and IsOTAUpdate, not this return
                // value.
                var isUpdateAvailable = OTAManager.IsOTAAvailable();
                // Any result other than eOK retries the check on a background thread through
                // CheckOTA, which reports status itself.
                if (OTAManager.OTAResult != OTAManager.OtaResult.eOK)
                {
                    CheckOTA();
                }
                else
                {
                    // Reached only when the fresh check reports eOK. With an update flagged, the
                    // button is relabelled to upgrade-now, and because OTAResult stays eOK the
                    // next click takes the DownloadOTA path at the top.
                    if (OTAManager.IsOTAUpdate)
                    {
                        IsUpdateStatusVisible = true;
                        UpdateMsgTypeImgSource = msg_dlg_warn;
                        UpdateMsgType = WarningMsgWinType.Warning;
                        var msg = TryParseResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
                        // The version is appended straight onto the resource text, so any
                        // separator has to be part of the resource string.
                        msg += OTAManager.OTAVer;
                        UpdateStatusString = msg;
                        CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
                        // OTASilentUpgrade reads this flag after a failed install to decide
                        // whether to restore the new-version message.
                        IsOTAAvilible = true;
                    }
                    else
                    {
                        switch (OTAManager.OTAResult)
                        {
                            case OTAManager.OtaResult.eUptodate:
                                {
                                    IsUpdateStatusVisible = true;
                                    UpdateMsgTypeImgSource = msg_dlg_ok;
                                    UpdateMsgType = WarningMsgWinType.OK;
                                    UpdateStatusString = TryParseResource("SETTINGS_TAB_ABOUT_UP_TO_DATE");
                                    CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                                }
                                break;
                            case OTAManager.OtaResult.eNetworkError:
                            case OTAManager.OtaResult.eServerReject:
                            case OTAManager.OtaResult.eServerError:
                                {
                                    IsUpdateStatusVisible = true;
                                    UpdateMsgTypeImgSource = msg_dlg_warn;
                                    UpdateMsgType = WarningMsgWinType.Warning;
                                    UpdateStatusString = TryParseResource("UPGRADE_CONNECT_FAILED");
                                    CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                                    IsOTAAvilible = false;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the About tab into the upgrade-now state used by ChkUpdate_Execute and the
        /// constructor. It runs whenever UpgradeState is assigned, and again after a failed
        /// signature check or a failed extraction so the user can retry.
        /// </summary>
        public void TriggerUpgradeState()
        {
            IsUpdateStatusVisible = true;
            UpdateMsgTypeImgSource = msg_dlg_warn;
            UpdateMsgType = WarningMsgWinType.Warning;
            var msg = TryParseResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
            msg += OTAManager.OTAVer;
            UpdateStatusString = msg;
            CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
            IsOTAAvilible = true;
        }



        public bool ChkUpdate_CanExecute()
        {
            return true;
        }
        public ICommand ChkUpdate
        {
            get
            {
                return new RelayCommand(ChkUpdate_Execute, ChkUpdate_CanExecute);
            }
        }

        /// <summary>
        /// True only if the driver installer sits in the user's Downloads folder. The file name
        /// carries its own leading backslash so plain concatenation gives folder\file; OnClosing
        /// and CheckVCDownload build the same path.
        /// </summary>
        public bool CheckDriverDonloaded()
        {
            String downloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
            var vcfile = "\\BelvefenBYOMDriver.exe";           
            return File.Exists(downloadPath + vcfile);
        }
        /// <summary>
        /// A state machine keyed on the button's current label, compared with localized resource
        /// text. The Download label starts a probe and a download; Downloading just shows the
        /// progress panel again; Install runs the installer. A label set from any other text falls
        /// into the empty else branch and does nothing.
        /// </summary>
        public void DownloadAndInstall_Execute()
        {
            if (Tab_Conferencing_Download_Install == TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD"))
            {
                // CheckVC runs on its own thread alongside the download started below. If its
                // probe fails, it switches the panel to the error view even while the download may
                // still be running.
                CheckVC();
                Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                // Relabelling to Downloading makes a second click take the next branch rather than
                // start a second download.
                Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOADING");

                ConferencingInfoVisible = Visibility.Collapsed;
                DownloadErrorVisible = Visibility.Collapsed;
                DownloadProgressBarVisible = Visibility.Visible;
                DownloadCompleteVisible = Visibility.Collapsed;

                DownloadVCAppDriver();
            }
            else if (Tab_Conferencing_Download_Install == TryParseResource("SETTINGS_TAB_BYOM_DOWNLOADING"))
            {
                ConferencingInfoVisible = Visibility.Collapsed;
                DownloadErrorVisible = Visibility.Collapsed;
                DownloadProgressBarVisible = Visibility.Visible;
                DownloadCompleteVisible = Visibility.Collapsed;
            }
            else if (Tab_Conferencing_Download_Install == TryParseResource("SETTINGS_TAB_BYOM_INSTALL"))
            {
                String downloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
                var vcfile = "\\BelvefenBYOMDriver.exe";
                if (CheckDriverDonloaded())
                {
                    // Process.Start returns once the installer is launched, and Shutdown then
                    // closes this app, so the installer runs with the app already closed.
                    System.Diagnostics.Process.Start(downloadPath + vcfile);
                    Application.Current.Shutdown();
                }
                else
                {
                    // The installer file is missing, so the label goes back to Download and the
                    // next click starts over from the first branch.
                    UpdateVCMsgTypeImgSource = msg_dlg_error;
                    UpdateVCMsgType = WarningMsgWinType.Error;
                    UpdateVCStatusString = TryParseResource("SETTINGS_TAB_BYOM_INFO_DOWNLOAD_FAILED");

                    Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                    Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
                    ConferencingInfoVisible = Visibility.Collapsed;
                    DownloadErrorVisible = Visibility.Visible;
                    DownloadProgressBarVisible = Visibility.Collapsed;
                    DownloadCompleteVisible = Visibility.Collapsed;
                }
            }
            else
            {

            }
        }
        public bool DownloadAndInstall_CanExecute()
        {
            return true;
        }
        public ICommand DownloadAndInstall
        {
            get
            {
                return new RelayCommand(DownloadAndInstall_Execute, DownloadAndInstall_CanExecute);
            }
        }

        /// <summary>
        /// Visibility of the clear button in the display-name box. The focus commands, ClearText
        /// and the SettingDispName handler all set it.
        /// </summary>
        public bool ClearTextVisible
        {
            get { return _clearTextVisible; }
            set
            {
                _clearTextVisible = value;
                OnPropertyChanged("ClearTextVisible");
            }
        }

        /// <summary>
        /// Setting SettingDispName to empty first runs the handler, which stores "" and saves it.
        /// The next line then overwrites the stored name with the machine name and saves again. The
        /// box stays empty while the saved name is the machine name.
        /// </summary>
        public void ClearText_Execute()
        {
            SettingDispName = string.Empty;
            Properties.Settings.Default.displayedname = Environment.MachineName;
            ClearTextVisible = false;
            Properties.Settings.Default.Save();
        }
        public bool ClearText_CanExecute()
        {
            return true;
        }
        public ICommand ClearText
        {
            get
            {
                return new RelayCommand(ClearText_Execute, ClearText_CanExecute);
            }
        }


        /// <summary>
        /// CancelCommand command
        /// </summary>
        public void CancelCommand_Execute()
        {

        }
        /// <summary>
        /// CancelCommand command
        /// </summary>
        public bool CancelCommand_CanExecute()
        {
            return true;
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
            }
        }
        /// <summary>
        /// Runs synchronously on the UI dispatcher at Background priority, so download callbacks on
        /// other threads can call it. It returns true only when a WarningMsgWithCancel window
        /// exists and is visible; the null start value counts as false.
        /// </summary>
        public bool CheckWarningWithCancelWindowOpen()
        {
            bool? isOpen = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                var warningWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is WarningMsgWithCancel);
                if (warningWindow == null)
                {
                    isOpen = false;
                    return;
                }
                if (warningWindow.IsVisible)
                {
                    isOpen = true;
                    return;
                }
                isOpen = false;
            }));
            return isOpen == true;
        }

        /// <summary>
        /// Shows the dialog modally on the UI thread, with the settings window as its parent if one
        /// is found. It returns ShowDialog's result, which OnClosing stores in _dialogResult: true
        /// means close and drop the download, false means stay.
        /// </summary>
        public bool? ShowWarningWithCancelWindow(WarningMsgWinType type, string strMsg)
        {
            bool? dialogResult = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                var dependencyParent = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is SettingWindow);
                WarningMsgWithCancel warningWindow = new WarningMsgWithCancel(type, strMsg, dependencyParent);
                dialogResult = warningWindow.ShowDialog();
            }));
            return dialogResult;
        }

        /// <summary>
        /// Passes the window's CancelEventArgs to OnClosing, so setting Cancel there keeps the
        /// window open.
        /// </summary>
        public ICommand ClosingCommand
        {
            get
            {
                return new RelayCommand<System.ComponentModel.CancelEventArgs>(OnClosing);
            }
        }

        /// <summary>
        /// Measures text as it would render in the NotoSans resource font at the given size, with
        /// Display text formatting. If the resource is missing, TryParseResourceObj returns null
        /// and the cast leaves fontfamily null.
        /// </summary>
        private Size MeasureString(string candidate, double FontSize)
        {
            var fontfamily = TryParseResourceObj("NotoSans") as FontFamily;
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontfamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                FontSize,
                Brushes.White,
                new NumberSubstitution(),
                TextFormattingMode.Display);

            return new Size(formattedText.Width, formattedText.Height);
        }

        #endregion // NotifyFocusedReceived


        public SettingTabColor SettingTabColor
        {
            get
            {
                return _tab_color;
            }
            set
            {
                _tab_color = value;
                OnPropertyChanged("SettingTabColor");
            }
        }

        /// <summary>
        /// Tab index from the view. The handler casts it to SettingTabColor and, for the
        /// conferencing tab, rebuilds that tab's panel state.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _index;
            }
            set
            {

                _index = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Read fresh on each get from the running assembly, as the four-part
        /// Major.Minor.Build.Revision text.
        /// </summary>
        public string AppVer
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Joins the label resource and the version with nothing between them, so any space must
        /// come from the resource text.
        /// </summary>
        public string AppVersion
        {
            get
            {
                return VersionText + AppVer;
            }
        }

        public string VersionText
        {
            get
            {
                return _versionText;
            }
        }

        /// <summary>
        /// Has no equality check, so assigning the same value still raises a change and makes the
        /// handler run TriggerUpgradeState again.
        /// </summary>
        public int UpgradeState
        {
            get { return _upgradestate; }
            set
            {
                _upgradestate = value;
                OnPropertyChanged("UpgradeState");
            }
        }

        public string VersionHistory
        {
            get { return _versionHistory; }
            set
            {
                _versionHistory = value;
                OnPropertyChanged("VersionHistory");
            }
        }
        public string CheckUpdate
        {
            get { return _checkUpdate; }
            set
            {
                _checkUpdate = value;
                OnPropertyChanged("CheckUpdate");
            }
        }

        public string TabGeneral
        {
            get { return _tabGeneral; }
            set
            {
                _tabGeneral = value;
                OnPropertyChanged("TabGeneral");
            }
        }
        public string TabFavorite
        {
            get { return _tabFavorite; }
            set
            {
                _tabFavorite = value;
                OnPropertyChanged("TabFavorite");
            }
        }
        public string TabAbout
        {
            get { return _tabAbout; }
            set
            {
                _tabAbout = value;
                OnPropertyChanged("TabAbout");
            }
        }

        public string DispNameTextWaterMark
        {
            get { return _dispNametextWaterMark; }
            set
            {
                _dispNametextWaterMark = value;
                OnPropertyChanged("DispNameTextWaterMark");
            }
        }

        /// <summary>
        /// Raises the extended event carrying old and new values. The handler casts to
        /// PropertyChangedExtendedEventArgs and reads NewValue, so this property must keep using
        /// OnPropertyChangedExt.
        /// </summary>
        public string SettingDispName
        {
            get { return _settingDispName; }
            set
            {
                var oldVal = _settingDispName;
                _settingDispName = value;
                OnPropertyChangedExt("SettingDispName", oldVal, value);
            }
        }

        public string ChkUpdateActiveImageSource
        {
            get { return _chkUpdateActiveImageSource; }
            set
            {
                _chkUpdateActiveImageSource = value;
                OnPropertyChanged("ChkUpdateActiveImageSource");
            }
        }

        public string ChkUpdateClickImageSource
        {
            get { return _chkUpdateClickImageSource; }
            set
            {
                _chkUpdateClickImageSource = value;
                OnPropertyChanged("ChkUpdateClickImageSource");
            }
        }
        /// <summary>
        /// This and the other bool options below are saved to settings by the handler each time
        /// they are set.
        /// </summary>
        public bool StartProjection
        {
            get { return _startProjection; }
            set
            {
                _startProjection = value;
                OnPropertyChanged("StartProjection");
            }
        }
        public bool MutePCAudio
        {
            get { return _mutePCAudio; }
            set
            {
                _mutePCAudio = value;
                OnPropertyChanged("MutePCAudio");
            }
        }
        public bool CloseToTray
        {
            get { return _closeToTray; }
            set
            {
                _closeToTray = value;
                OnPropertyChanged("CloseToTray");
            }
        }
        public string StartProjectionString
        {
            get { return _startProjectionString; }
            set
            {
                _startProjectionString = value;
                OnPropertyChanged("StartProjectionString");
            }
        }
        public string MutePCAudioString
        {
            get { return _mutePCAudioString; }
            set
            {
                _mutePCAudioString = value;
                OnPropertyChanged("MutePCAudioString");
            }
        }
        public string CloseToTrayString
        {
            get { return _closeToTrayString; }
            set
            {
                _closeToTrayString = value;
                OnPropertyChanged("CloseToTrayString");
            }
        }
        public string DisplayedName
        {
            get { return _displayedName; }
            set
            {
                _displayedName = value;
                OnPropertyChanged("DisplayedName");
            }
        }
        public string AppInfoText
        {
            get { return _appinfoText; }
            set
            {
                _appinfoText = value;
                OnPropertyChanged("AppInfoText");
            }
        }

        public string UpdateStatusString
        {
            get { return _updateMsg; }
            set
            {
                _updateMsg = value;
                OnPropertyChanged("UpdateStatusString");
            }
        }

        public string UpdateVCStatusString
        {
            get { return _updateVCMsg; }
            set
            {
                _updateVCMsg = value;
                OnPropertyChanged("UpdateVCStatusString");
            }
        }

        public string UpdateMsgTypeImgSource
        {
            get { return _updateMsgTypeImgSource; }
            set
            {
                _updateMsgTypeImgSource = value;
                OnPropertyChanged("UpdateMsgTypeImgSource");
            }
        }

        public WarningMsgWinType UpdateMsgType
        {
            get { return _updateMsgType; }
            set
            {
                _updateMsgType = value;
                OnPropertyChanged("UpdateMsgType");
            }
        }

        public bool IsNormalInstalledVersion
        {
            get { return _isNormalInstalledVersion; }
            set
            {
                _isNormalInstalledVersion = value;
                OnPropertyChanged("IsNormalInstalledVersion");
            }
        }

        /// <summary>
        /// Stored through the dependency property system, not OnPropertyChanged, so setting it does
        /// not reach OnSettingViewModelPropertyChanged.
        /// </summary>
        public bool DisplayedNameFocused
        {
            get { return (bool)GetValue(DisplayedNameFocusedProperty); }
            set { SetValue(DisplayedNameFocusedProperty, value); }
        }

        public bool IsUpdateStatusVisible
        {
            get { return _isUpdateStatusVisible; }
            set
            {
                _isUpdateStatusVisible = value;
                OnPropertyChanged("IsUpdateStatusVisible");
            }
        }

        /// <summary>
        /// Also set from the CheckVC worker thread, so change notifications for these panel
        /// properties can come from a non-UI thread.
        /// </summary>
        public Visibility DownloadProgressBarVisible
        {
            get { return _DownloadProgressBarVisible; }
            set
            {
                _DownloadProgressBarVisible = value;
                OnPropertyChanged("DownloadProgressBarVisible");
            }
        }
        public Visibility DownloadErrorVisible
        {
            get { return _DownloadErrorVisible; }
            set
            {
                _DownloadErrorVisible = value;
                OnPropertyChanged("DownloadErrorVisible");
            }
        }
        public Visibility ConferencingInfoVisible
        {
            get { return _ConferencingInfoVisible; }
            set
            {
                _ConferencingInfoVisible = value;
                OnPropertyChanged("ConferencingInfoVisible");
            }
        }
        public Visibility DownloadCompleteVisible
        {
            get { return _DownloadCompleteVisible; }
            set
            {
                _DownloadCompleteVisible = value;
                OnPropertyChanged("DownloadCompleteVisible");
            }
        }

        public bool IsOTAProgressBarVisible
        {
            get { return _isOTAProgressBarVisible; }
            set
            {
                _isOTAProgressBarVisible = value;
                OnPropertyChanged("IsOTAProgressBarVisible");
            }
        }

        public string UpdateVCMsgTypeImgSource
        {
            get { return _updateVCMsgTypeImgSource; }
            set
            {
                _updateVCMsgTypeImgSource = value;
                OnPropertyChanged("UpdateVCMsgTypeImgSource");
            }
        }

        public WarningMsgWinType UpdateVCMsgType
        {
            get { return _updateVCMsgType; }
            set
            {
                _updateVCMsgType = value;
                OnPropertyChanged("UpdateVCMsgType");
            }
        }

        /// <summary>
        /// Holds WebClient's ProgressPercentage for the update download, 0 to 100.
        /// </summary>
        public int DownloadProgressValue
        {
            get { return _downloadProgressValue; }
            set
            {
                _downloadProgressValue = value;
                OnPropertyChanged("DownloadProgressValue");
            }
        }
        /// <summary>
        /// Holds the driver download's ProgressPercentage, 0 to 100.
        /// </summary>
        public int VCAppDriverDownloadProgressValue
        {
            get { return _vcappdriverdownloadProgressValue; }
            set
            {
                _vcappdriverdownloadProgressValue = value;
                OnPropertyChanged("VCAppDriverDownloadProgressValue");
            }
        }

        public bool ChkUpdateEnabled
        {
            get { return _chkUpdateEnabled; }
            set
            {
                _chkUpdateEnabled = value;
                OnPropertyChanged("ChkUpdateEnabled");
            }
        }


        public bool ChkVCUpdateEnabled
        {
            get { return _chkVCUpdateEnabled; }
            set
            {
                _chkVCUpdateEnabled = value;
                OnPropertyChanged("ChkVCUpdateEnabled");
            }
        }

        public string StartupAudioStatusString
        {
            get { return _startupAudioStatusString; }
            set
            {
                _startupAudioStatusString = value;
                OnPropertyChanged("StartupAudioStatusString");
            }
        }

        public string EnableVirtualSpeakerString
        {
            get { return _EnableVirtualSpeakerString; }
            set {
                _EnableVirtualSpeakerString = value;
                OnPropertyChanged("EnableVirtualSpeakerString");
            }
        }

        public bool EnableVirtualSpeaker
        {
            get { return _EnableVirtualSpeaker; }
            set
            {
                _EnableVirtualSpeaker = value;
                OnPropertyChanged("EnableVirtualSpeaker");
            }
        }

        /// <summary>
        /// The handler has an empty case for this name, so changes are announced but not saved.
        /// </summary>
        public bool VCOption
        {
            get => _vcOption;
            set
            {
                _vcOption = value;
                OnPropertyChanged("VCOption");
            }
        }

        public string Tab_Conferencing
        {
            get { return _tab_conferencing; }
            set
            {
                _tab_conferencing = value;
                OnPropertyChanged("Tab_Conferencing");
            }
        }

        public string Tab_Conferencing_Title
        {
            get { return _tab_conferencing_title; }
            set
            {
                _tab_conferencing_title = value;
                OnPropertyChanged("Tab_Conferencing_Title");
            }
        }

        public string Tab_Conferencing_Title_Complete
        {
            get { return _tab_conferencing_title_complete; }
            set
            {
                _tab_conferencing_title_complete = value;
                OnPropertyChanged("Tab_Conferencing_Title_Complete");
            }
        }

        /// <summary>
        /// Doubles as the driver flow's state. DownloadAndInstall_Execute branches by comparing it
        /// with resource strings, so it must only be set from those resources.
        /// </summary>
        public string Tab_Conferencing_Download_Install
        {
            get { return _tab_conferencing_download_install; }
            set
            {
                _tab_conferencing_download_install = value;
                OnPropertyChanged("Tab_Conferencing_Download_Install");
            }
        }

        public string Tab_Conferencing_Info
        {
            get { return _tab_conferencing_info; }
            set
            {
                _tab_conferencing_info = value;
                OnPropertyChanged("Tab_Conferencing_Info");
            }
        }

        public bool StartupAudioStatus
        {
            get { return _startupAudioStatus; }
            set
            {
                _startupAudioStatus = value;
                OnPropertyChanged("StartupAudioStatus");
            }
        }

        /// <summary>
        /// Seeds every bindable value from settings and resources, then puts the About tab into the
        /// state matching the last update check.
        /// </summary>
        public SettingViewModel()
        {
            // Subscribes first, so each assignment below already goes through the handler. Options
            // are saved back unchanged, the stored name is trimmed to 20 characters, and
            // SelectedIndex updates the tab colour.
            PropertyChanged += OnSettingViewModelPropertyChanged; // standard

            // config setting
            DispNameTextWaterMark = Environment.MachineName;
            StartProjection = Properties.Settings.Default.autoproject;
            MutePCAudio = Properties.Settings.Default.muteaudio;
            CloseToTray = Properties.Settings.Default.closetotray;
            StartupAudioStatus = Properties.Settings.Default.startup_audio_status;
            EnableVirtualSpeaker = Properties.Settings.Default.enableVirtualSpeaker;
            // An empty stored name is replaced by the machine name before it is copied into the
            // box. The SettingDispName handler then saves it.
            if (string.IsNullOrEmpty(Properties.Settings.Default.displayedname))
            {
                Properties.Settings.Default.displayedname = Environment.MachineName;
            }
            SettingDispName = Properties.Settings.Default.displayedname;
            ClearTextVisible = false;

            VersionHistory = TryParseResource("SETTINGS_TAB_ABOUT_VERSION_HISTORY");
            CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
            TabGeneral = TryParseResource("SETTINGS_TAB_GENERAL");
            TabFavorite = TryParseResource("SETTINGS_TAB_FAVORITE");
            TabAbout = TryParseResource("SETTINGS_TAB_ABOUT");
            StartProjectionString = TryParseResource("SETTINGS_TAB_GENERAL_START_PROJECTION");
            MutePCAudioString = TryParseResource("SETTINGS_TAB_GENERAL_MUTE_PC_AUDIO");
            DisplayedName = TryParseResource("SETTINGS_TAB_GENERAL_TITLE");
            AppInfoText = TryParseResource("SETTINGS_TAB_ABOUT_TITLE");
            CloseToTrayString = TryParseResource("SETTINGS_TAB_GENERAL_CLOSE_TO_TRAY");
            StartupAudioStatusString = TryParseResource("STARTUP_AUDIO_STATUS");

            EnableVirtualSpeakerString = TryParseResource("SETTINGS_TAB_GENERAL_ENABLE_VIRTUAL_SPEAKER");
        
            Tab_Conferencing = TryParseResource("SETTINGS_TAB_BYOM");
            // This title is overwritten by the SelectedIndex handler whenever the conferencing tab
            // is selected, while the visibility below opens on the info panel.
            Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE_DOWNLOAD_COMPLETE");
            Tab_Conferencing_Title_Complete = TryParseResource("SETTINGS_TAB_BYOM_INSTALL_TIP");
            Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
            Tab_Conferencing_Info = TryParseResource("SETTINGS_TAB_BYOM_USAGE_TIP");
            ConferencingInfoVisible = Visibility.Visible;

            // Preloads the driver error text and icon, so the error panel has content whenever
            // DownloadErrorVisible is switched on later.
            UpdateVCMsgTypeImgSource = msg_dlg_error;
            UpdateVCMsgType = WarningMsgWinType.Error;
            UpdateVCStatusString = TryParseResource("SETTINGS_TAB_BYOM_INFO_DOWNLOAD_FAILED");

            // With an update flagged, the window opens on the About tab by setting SelectedIndex,
            // whose handler also updates SettingTabColor.
            if (OTAManager.IsOTAUpdate)
            {
                IsUpdateStatusVisible = true;
                UpdateMsgTypeImgSource = msg_dlg_warn;
                UpdateMsgType = WarningMsgWinType.Warning;
                SelectedIndex = (int)SettingTabColor.Tab_About;
                var msg = TryParseResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
                msg += OTAManager.OTAVer;
                UpdateStatusString = msg;
                CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
                IsOTAAvilible = true;
            }
            else
            {
                // Hidden by default; only the up-to-date and failure results below show a status
                // line.
                IsUpdateStatusVisible = false;
                switch (OTAManager.OTAResult)
                {
                    case OTAManager.OtaResult.eUptodate:
                        {
                            IsUpdateStatusVisible = true;
                            UpdateMsgTypeImgSource = msg_dlg_ok;
                            UpdateMsgType = WarningMsgWinType.OK;
                            UpdateStatusString = TryParseResource("SETTINGS_TAB_ABOUT_UP_TO_DATE");
                            CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                        }
                        break;
                    case OTAManager.OtaResult.eNetworkError:
                    case OTAManager.OtaResult.eServerReject:
                    case OTAManager.OtaResult.eServerError:
                        {
                            IsUpdateStatusVisible = true;
                            UpdateMsgTypeImgSource = msg_dlg_warn;
                            UpdateMsgType = WarningMsgWinType.Warning;
                            UpdateStatusString = TryParseResource("UPGRADE_CONNECT_FAILED");
                            CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                            IsOTAAvilible = false;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The user's last answer in the closing dialog. CheckOTADownload installs only while it is
        /// null or false, and any tab switch resets it to null.
        /// </summary>
        private bool? _dialogResult = null;
        /// <summary>
        /// True once an update has been offered, and false after a connection failure.
        /// OTASilentUpgrade reads it to restore the new-version message.
        /// </summary>
        private bool IsOTAAvilible = false;
        /// <summary>
        /// Central reaction to every PropertyChanged raised by this instance. The property is
        /// looked up by name through reflection, so every name raised must be a public readable
        /// property of this class; otherwise GetProperty returns null and the GetValue call throws.
        /// </summary>
        private void OnSettingViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var value = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
            switch (e.PropertyName)
            {
                case "SettingDispName":
                    // Any other argument type makes ext null, so the NewValue read below would
                    // throw.
                    var ext = e as PropertyChangedExtendedEventArgs;
                    var newVal = ext.NewValue as string;
                    if (ext.NewValue != null)
                    {
                        // Example: a 25-character name is cut to its first 20 characters. That
                        // assignment re-enters this handler, which stores and saves the
                        // 20-character value; the break then skips storing the 25-character one.
                        var MaxLenOfDispName = 20;
                        if (newVal.Length > MaxLenOfDispName)
                        {
                            SettingDispName = newVal.Substring(0, MaxLenOfDispName);
                            break;
                        }
                        Properties.Settings.Default.displayedname = newVal;
                    }
                    // Runs for a null name too: the clear button follows whether the box has text,
                    // and settings are saved.
                    ClearTextVisible = !string.IsNullOrEmpty(SettingDispName);
                    Properties.Settings.Default.Save();
                    break;
                case "SelectedIndex":
                    SettingTabColor = (SettingTabColor)value;
                    // A tab switch forgets the last closing-dialog answer, so the answer no longer
                    // blocks a later install in CheckOTADownload.
                    _dialogResult = null;
                    // Switching on the boxed object with an int constant pattern matches only when
                    // the boxed value is an int equal to the conferencing tab's number.
                    switch (value)
                    {
                        case (int)SettingTabColor.Tab_Conferencing:
                            {  
                            // Both the completion flag and the file on disk are required. If the
                            // file was removed after downloading, the tab goes back to the
                            // Download state.
                            if (_downloadVCComplete == true && CheckDriverDonloaded())
                            {
                                Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE_DOWNLOAD_COMPLETE");
                                Tab_Conferencing_Title_Complete = TryParseResource("SETTINGS_TAB_BYOM_INSTALL_TIP");
                                Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_INSTALL");
                                ConferencingInfoVisible = Visibility.Collapsed;
                                DownloadErrorVisible = Visibility.Collapsed;
                                DownloadProgressBarVisible = Visibility.Collapsed;
                                DownloadCompleteVisible = Visibility.Visible;
                            }
                            else
                            {
                                Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                                Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
                                ConferencingInfoVisible = Visibility.Visible;
                                DownloadErrorVisible = Visibility.Collapsed;
                                DownloadProgressBarVisible = Visibility.Collapsed;
                                DownloadCompleteVisible = Visibility.Collapsed;
                            }
                            break;
                            }
                    }

                    break;
                case "MutePCAudio":
                    Properties.Settings.Default.muteaudio = MutePCAudio;
                    Properties.Settings.Default.Save();
                    break;
                case "StartProjection":
                    Properties.Settings.Default.autoproject = StartProjection;
                    Properties.Settings.Default.Save();
                    break;
                case "CloseToTray":
                    Properties.Settings.Default.closetotray = CloseToTray;
                    Properties.Settings.Default.Save();
                    break;
                case "UpgradeState":
                    TriggerUpgradeState();
                    break;
                case "VCOption":
                    break;
                case "StartupAudioStatus":
                    Properties.Settings.Default.startup_audio_status = StartupAudioStatus;
                    Properties.Settings.Default.Save();
                    break;
                case "EnableVirtualSpeaker":
                    Properties.Settings.Default.enableVirtualSpeaker = EnableVirtualSpeaker;
                    Properties.Settings.Default.Save();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Repeats the update check on a background thread and waits 500 ms before reporting.
        /// Properties set here raise change notifications from that thread. When an update is
        /// found, it only sends the "UpdateAvailable" message and leaves the status text to whoever
        /// receives it.
        /// </summary>
        private void CheckOTA()
        {
            Thread thread = new Thread(() =>
            {
                IsUpdateStatusVisible = false;
                bool isUpdateOTA = OTAManager.IsOTAAvailable();
                Task.Delay(500).Wait();
                if (isUpdateOTA == true)
                {
                    IsUpdateStatusVisible = true;
                    SendNotificationMessage(true, "UpdateAvailable", NotificationMessage.eMsgType.eBoolean);
                }
                else
                {
                    switch (OTAManager.OTAResult)
                    {
                        case OTAManager.OtaResult.eUptodate:
                            {
                                IsUpdateStatusVisible = true;
                                UpdateMsgTypeImgSource = msg_dlg_ok;
                                UpdateMsgType = WarningMsgWinType.OK;
                                UpdateStatusString = TryParseResource("SETTINGS_TAB_ABOUT_UP_TO_DATE");
                                CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                                IsOTAAvilible = true;
                            }
                            break;
                        case OTAManager.OtaResult.eNetworkError:
                        case OTAManager.OtaResult.eServerReject:
                        case OTAManager.OtaResult.eServerError:
                            {
                                IsUpdateStatusVisible = true;
                                UpdateMsgTypeImgSource = msg_dlg_warn;
                                UpdateMsgType = WarningMsgWinType.Warning;
                                UpdateStatusString = TryParseResource("UPGRADE_CONNECT_FAILED");
                                CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                                IsOTAAvilible = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Shows the upgrading status, then starts the package download and the 5-second network
        /// watchdog. Results arrive later through OTADownloadProgressChanged and
        /// OTADownloadDataCompleted.
        /// </summary>
        private void DownloadOTA()
        {
            CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_UPGRADING");
            IsUpdateStatusVisible = true;
            UpdateMsgTypeImgSource = msg_dlg_warn;
            UpdateMsgType = WarningMsgWinType.Warning;
            UpdateStatusString = TryParseResource("SETTINGS_TAB_ABOUT_UPGRADE_IN_PROCESS");

            try
            {
                myWebClient = new MyWebClient();
                myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OTADownloadProgressChanged);
                myWebClient.DownloadDataCompleted += OTADownloadDataCompleted;
                var url = OTAManager.OTADownloadURL;

                // A new timer is created on every call. It raises Elapsed on a thread-pool thread
                // and, with AutoReset, keeps firing until Timer_Elapsed or
                // OTADownloadDataCompleted stops it.
                timer = new System.Timers.Timer();
                timer.Interval = 5000; // 5초
                // The async lambda awaits each probe. System.Timers.Timer can raise Elapsed again
                // while a slow probe is still running.
                timer.Elapsed += async (sender, e) => await Timer_Elapsed(sender, e);
                timer.AutoReset = true;
                timer.Start();
                // Returns immediately. Completion, cancellation or errors are reported only
                // through the handlers attached above.
                myWebClient.DownloadDataAsync(new Uri(url));

                // Turning the button off marks the update as running for OnClosing and stops
                // ChkUpdate_Execute from being triggered again.
                ChkUpdateEnabled = false;
                IsOTAProgressBarVisible = true;
            }
            catch (Exception ex)
            {
                myWebClient.CancelAsync();

                // If the download could not start, the connect-failed status and the Check label
                // are restored.
                IsUpdateStatusVisible = true;
                UpdateMsgTypeImgSource = msg_dlg_warn;
                UpdateMsgType = WarningMsgWinType.Warning;
                UpdateStatusString = TryParseResource("UPGRADE_CONNECT_FAILED");
                CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
            }

        }

        /// <summary>
        /// Runs on each timer tick. A failed probe cancels the download and restores the
        /// check-update state; a successful one does nothing.
        /// </summary>
        private async Task Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Check network availability
            bool isConnected = await CheckNetworkStatusWithHttpClient();
            // If the network is not available, cancel the download and stop the timer
            if (!isConnected)
            {
                // Stopping the timer, cancelling the client and setting bound properties are done
                // on the UI dispatcher rather than the timer thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Console.WriteLine("Network is not available. Cancelling download and stopping timer.");
                    timer.Stop();
                    myWebClient.CancelAsync();
                    IsUpdateStatusVisible = true;
                    UpdateMsgTypeImgSource = msg_dlg_warn;
                    UpdateMsgType = WarningMsgWinType.Warning;
                    UpdateStatusString = TryParseResource("UPGRADE_CONNECT_FAILED");
                    CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                    ChkUpdateEnabled = true;
                    IsOTAProgressBarVisible = false;
                }));
            }
        }

        /// <summary>
        /// Probes the network by sending a GET to the package address itself. GetAsync in its
        /// default mode finishes only after the whole body is read, so each probe transfers the
        /// full response. Any exception counts as offline.
        /// </summary>
        private async Task<bool> CheckNetworkStatusWithHttpClient()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(OTAManager.OTADownloadURL);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        private void OTADownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Verifies the package before installing. The package bytes and the Base64 signature are
        /// copied into unmanaged memory for ManagedVerifySignature; both blocks are freed and the
        /// controller is disposed before any file work starts.
        /// </summary>
        private void CheckOTADownload(byte[] data)
        {
            _downloadData = data;
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, buffer, data.Length);

            var strSignature = OTAManager.OTASign;
            // Signature text that is not valid Base64 throws here. OTADownloadDataCompleted's
            // catch then shows connect-failed.
            byte[] signatureBytes = Convert.FromBase64String(strSignature);
            IntPtr signature = Marshal.AllocHGlobal(signatureBytes.Length);
            Marshal.Copy(signatureBytes, 0, signature, signatureBytes.Length);

            var controller = MyBeamOpClient.Instance;


            var isPass = controller.ManagedVerifySignature(buffer, data.Length, signature, signatureBytes.Length);

            Marshal.FreeHGlobal(buffer);
            Marshal.FreeHGlobal(signature);
            controller.Dispose();

            // Installs only if the signature passed, no cancel dialog is showing and the user has
            // not chosen to abandon. A passed check blocked by the dialog matches neither branch;
            // OnClosing calls this again when the user chooses to stay.
            if (isPass == true && CheckWarningWithCancelWindowOpen() == false && (_dialogResult == null || _dialogResult == false))
            {
                try
                {
                    ChkUpdateEnabled = true;
                    // Cleared first so OnClosing will not run verification again on data already
                    // being installed.
                    _downloadOTAComplete = false;

                    String downloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
                    // FileMode.Create overwrites a package left by an earlier attempt under the
                    // same name.
                    var otaPath = downloadPath + "\\" + OTAManager.OTADownloadFileName;
                    using (FileStream fs = new FileStream(otaPath, FileMode.Create))
                        fs.Write(data, 0, data.Length);

                    // The extract root is normalized with a trailing separator, so the prefix test
                    // below cannot match a sibling folder. For example, the root C:\x\Downloads\
                    // does not match C:\x\DownloadsB\f. An empty download path falls back to the
                    // current directory.
                    var extractRoot = System.IO.Path.GetFullPath(string.IsNullOrEmpty(downloadPath) ? "." : downloadPath);
                    if (!extractRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        extractRoot += System.IO.Path.DirectorySeparatorChar;
                    }

                    using (var archive = ZipFile.OpenRead(otaPath))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            // Each entry's full path is resolved first, and entries that would
                            // land outside the root (for example a name starting with ..\) are
                            // skipped silently. Files already present are overwritten.
                            var entryPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(downloadPath, entry.FullName));
                            if (!entryPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            entry.ExtractToFile(entryPath, true);
                        }
                    }

                    OTASilentUpgrade();
                }
                catch (Exception ex)
                {
                    // Extraction or install setup failed, so the progress bar is hidden and the
                    // upgrade-now state returns for a retry. The button was already re-enabled
                    // above.
                    IsOTAProgressBarVisible = false;
                    TriggerUpgradeState();
                }
            }
            else if (isPass == false)
            {
                // A failed signature re-enables the button and offers the upgrade again without
                // writing anything to disk.
                ChkUpdateEnabled = true;
                IsOTAProgressBarVisible = false;
                TriggerUpgradeState();
            }
        }

        /// <summary>
        /// The timer is stopped first in every case. A cancelled download only disposes the client
        /// and leaves the status set by Timer_Elapsed or OnClosing. Reading e.Result throws when
        /// the download failed, which lands in the catch and shows connect-failed.
        /// </summary>
        private void OTADownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            timer?.Stop();
            try
            {
                if (e.Cancelled)
                {
                    myWebClient.Dispose();
                    return;
                }
                _downloadData = e.Result;
                // Set before verification starts, so a close attempt that happens during
                // verification still knows the data arrived.
                _downloadOTAComplete = true;
                CheckOTADownload(_downloadData);
            }
            catch (Exception ex)
            {
                myWebClient.Dispose();

                IsUpdateStatusVisible = true;
                UpdateMsgTypeImgSource = msg_dlg_warn;
                UpdateMsgType = WarningMsgWinType.Warning;
                UpdateStatusString = TryParseResource("UPGRADE_CONNECT_FAILED");
                CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                ChkUpdateEnabled = true;
                IsOTAProgressBarVisible = false;

            }
        }

        /// <summary>
        /// Expects extraction to have produced a file named like the package without ".zip"; for
        /// example, the package "App.msi.zip" gives "App.msi". Replace removes every ".zip" in the
        /// path, not only the suffix.
        /// </summary>
        private void OTASilentUpgrade()
        {
            String downloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
            var otaPath = downloadPath + "\\" + OTAManager.OTADownloadFileName;
            try
            {
                if (File.Exists(otaPath))
                {
                    var appPath = otaPath.Replace(".zip", "");
                    if (File.Exists(appPath))
                    {
                        Process otaProcess = new Process();
                        otaProcess.StartInfo.FileName = "msiexec.exe";
                        otaProcess.StartInfo.WorkingDirectory = downloadPath;
                        // /i installs the package and /norestart prevents a reboot; /qb-! shows
                        // basic progress without a cancel button or a final modal box. The "runas"
                        // verb asks for elevation, and declining it throws, which lands in the
                        // catch.
                        otaProcess.StartInfo.Arguments = string.Format(" /norestart /qb-!  /i \"{0}\"", appPath);
                        otaProcess.StartInfo.Verb = "runas";
                        otaProcess.Start();
                        // Blocks the calling thread until msiexec exits; only then are the
                        // extracted installer and the package deleted.
                        otaProcess.WaitForExit();
                        File.Delete(appPath);
                    }
                    File.Delete(otaPath);
                }
            }
            catch (Exception ex)
            {
                // The install failed or was declined, so progress and status are cleared. When an
                // update had been offered, the button and the new-version message come back so the
                // user can retry.
                IsOTAProgressBarVisible = false;
                IsUpdateStatusVisible = false;
                DownloadProgressValue = 0;
                CheckUpdate = TryParseResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
                UpdateStatusString = string.Empty;
                if (IsOTAAvilible)
                {
                    ChkUpdateEnabled = true;
                    IsUpdateStatusVisible = true;
                    var msg = TryParseResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
                    msg += OTAManager.OTAVer;
                    UpdateStatusString = msg;
                }
            }
        }

        /// <summary>
        /// Probes the driver address on a background thread: GET with a 5-second timeout after a
        /// 500 ms pause. A 200 response leaves the progress panel in place for the running
        /// download. Any other status or an exception switches the tab to the error panel and the
        /// Download label.
        /// </summary>
        private void CheckVC()
        {
            Thread thread = new Thread(() =>
            {
                ConferencingInfoVisible = Visibility.Collapsed;
                DownloadErrorVisible = Visibility.Collapsed;
                DownloadProgressBarVisible = Visibility.Visible;
                DownloadCompleteVisible = Visibility.Collapsed;

                bool isVCAvailable = true;
                Task.Delay(500).Wait();
                try
                {
                    isVCAvailable = true;
                    var url = downloadVCUri;
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Accept = "application/json";
                    request.Timeout = 5000;

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            isVCAvailable = true;
                        }
                        else
                        {
                            isVCAvailable = false;
                        }
                    }
                }
                catch (WebException)
                {
                    isVCAvailable = false;
                }
                catch (Exception)
                {
                    isVCAvailable = false;
                }

                if (isVCAvailable == false)
                {
                    Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                    Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
                    ConferencingInfoVisible = Visibility.Collapsed;
                    DownloadErrorVisible = Visibility.Visible;
                    DownloadProgressBarVisible = Visibility.Collapsed;
                    DownloadCompleteVisible = Visibility.Collapsed;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Starts the driver download without a network watchdog. Turning ChkVCUpdateEnabled off is
        /// what makes OnClosing ask before closing.
        /// </summary>
        private void DownloadVCAppDriver()
        {
            try
            {
                myVCClient = new MyWebClient();
                myVCClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(VCDownloadProgressChanged);
                myVCClient.DownloadDataCompleted += VCDownloadDataCompleted;
                var url = downloadVCUri;
                myVCClient.DownloadDataAsync(new Uri(url));

                ChkVCUpdateEnabled = false;
            }
            catch (Exception ex)
            {
                // If starting the download failed, the tab goes back to the Download label with
                // the error panel showing.
                myVCClient.CancelAsync();

                Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
                ConferencingInfoVisible = Visibility.Collapsed;
                DownloadErrorVisible = Visibility.Visible;
                DownloadProgressBarVisible = Visibility.Collapsed;
                DownloadCompleteVisible = Visibility.Collapsed;
            }
        }

        private void VCDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            VCAppDriverDownloadProgressValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Writes the driver bytes to the Downloads folder, deleting any earlier copy first. The
        /// button is re-enabled before the write, so OnClosing stops prompting even if the write
        /// then fails.
        /// </summary>
        private void CheckVCDownload(byte[] data)
        {
            _downloadVCData = data;
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, buffer, data.Length);

            Marshal.FreeHGlobal(buffer);

            try
            {
                ChkVCUpdateEnabled = true;

                //pc용 파일 경로 및 이름
                String downloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
                var vcfile = "\\BelvefenBYOMDriver.exe";

                //경로에 이미 파일이 있으면 지움
                if (File.Exists(downloadPath + vcfile))
                {
                    File.Delete(downloadPath + vcfile);
                }

                using (FileStream fs = new FileStream(downloadPath + vcfile, FileMode.Create))
                    fs.Write(data, 0, data.Length);

                Console.WriteLine("CheckVCDownload Complete");

            }
            catch (Exception ex)
            {
                // The write failed, so the completion flag is cleared; that makes the conferencing
                // tab show Download again instead of Install.
                _downloadVCComplete = false;
                Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
                ConferencingInfoVisible = Visibility.Collapsed;
                DownloadErrorVisible = Visibility.Visible;
                DownloadProgressBarVisible = Visibility.Collapsed;
                DownloadCompleteVisible = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches to the install state before looking at the result. A failed download then
        /// throws on e.Result and the catch replaces it with the error panel. A cancelled download
        /// returns and keeps the install panel.
        /// </summary>
        private void VCDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE_DOWNLOAD_COMPLETE");
            Tab_Conferencing_Title_Complete = TryParseResource("SETTINGS_TAB_BYOM_INSTALL_TIP");
            Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_INSTALL");
            ConferencingInfoVisible = Visibility.Collapsed;
            DownloadErrorVisible = Visibility.Collapsed;
            DownloadProgressBarVisible = Visibility.Collapsed;
            DownloadCompleteVisible = Visibility.Visible;

            try
            {
                if (e.Cancelled)
                {
                    myVCClient.Dispose();
                    return;
                }
                _downloadVCData = e.Result;
                _downloadVCComplete = true;
                CheckVCDownload(_downloadVCData);
                Console.WriteLine("VCDownloadDataCompleted");

            }
            catch (Exception ex)
            {
                myVCClient.Dispose();
                Tab_Conferencing_Title = TryParseResource("SETTINGS_TAB_BYOM_TITLE");
                Tab_Conferencing_Download_Install = TryParseResource("SETTINGS_TAB_BYOM_DOWNLOAD");
                ConferencingInfoVisible = Visibility.Collapsed;
                DownloadErrorVisible = Visibility.Visible;
                DownloadProgressBarVisible = Visibility.Collapsed;
                DownloadCompleteVisible = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Asks in order: first about a running update, then about a running driver download, the
        /// second only if the first did not keep the window open. Answering false keeps the window
        /// open and verifies any update data that finished meanwhile; answering true cancels,
        /// deletes the file and sends its path as "DeleteDownloadedFile". A null answer matches
        /// neither branch, so Cancel stays as it was.
        /// </summary>
        private void OnClosing(CancelEventArgs args)
        {
            String downloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
            if (ChkUpdateEnabled == false)
            {
                var msg = TryParseResource("INTERRUPT_UPGRADE");
                _dialogResult = ShowWarningWithCancelWindow(WarningMsgWinType.Warning, msg);
                if (_dialogResult == false)
                {
                    if (_downloadOTAComplete)
                    {
                        CheckOTADownload(_downloadData);
                    }
                    args.Cancel = true;
                }
                else if (_dialogResult == true)
                {
                    myWebClient.CancelAsync();
                    var otaPath = downloadPath + "\\" + OTAManager.OTADownloadFileName;
                    try
                    {
                        if (File.Exists(otaPath))
                        {
                            File.Delete(otaPath);
                        }
                    }
                    catch (IOException ex)
                    {
                    }
                    finally
                    {
                        args.Cancel = false;
                        SendNotificationMessage(otaPath, "DeleteDownloadedFile", NotificationMessage.eMsgType.eString);
                    }
                }
            }



            // The update client is disposed whenever one exists, whatever the dialog answer was.
            if (myWebClient != null)
            {
                myWebClient.Dispose();
            }

            // The second prompt appears only when the driver download is still running and the
            // first prompt did not keep the window open.
            if (ChkVCUpdateEnabled == false && args.Cancel == false)
            {
                var msg = TryParseResource("SETTINGS_TAB_CONFERENCING_DOWNLOAD_INTERRUPT");
                _dialogResult = ShowWarningWithCancelWindow(WarningMsgWinType.Warning, msg);
                if (_dialogResult == false)
                {
                    if (_downloadOTAComplete)
                    {
                        CheckOTADownload(_downloadData);
                    }
                    args.Cancel = true;
                }
                else if (_dialogResult == true)
                {
                    myVCClient.CancelAsync();
                    var vcbyompath = downloadPath + "\\BelvefenBYOMDriver.exe";
                    try
                    {
                        File.Delete(vcbyompath);
                    }
                    catch (IOException ex)
                    {
                    }
                    finally
                    {
                        args.Cancel = false;
                        SendNotificationMessage(vcbyompath, "DeleteDownloadedFile", NotificationMessage.eMsgType.eString);
                    }
                }
            }
            myVCClient?.Dispose();
        }

        /// <summary>
        /// Pins the target through GCHandleProvider and sends its pointer inside a
        /// NotificationMessage through the MVVM Light default messenger. The provider is disposed
        /// as soon as Send returns, so recipients must use the pointer during delivery. Any failure
        /// is only written to the console.
        /// </summary>
        private void SendNotificationMessage(object target, string msgName, NotificationMessage.eMsgType msgType = NotificationMessage.eMsgType.eObject)
        {
            try
            {
                using (var handle = new GCHandleProvider(target))
                {
                    var msgObject = new NotificationMessage() { MsgName = msgName, MsgType = msgType, MsgContent = handle.Pointer };
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msgObject);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("SendNotificationMessage exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the resource as a string, or "" when the key is missing or the value is not a
        /// string, after logging at level 4. Callers compare these strings with each other, so two
        /// missing keys would both be "" and match.
        /// </summary>
        private string TryParseResource(string resourceName)
        {
            string tmp = string.Empty;
            try
            {
                tmp = (string)Application.Current.FindResource(resourceName);
            }
            catch (Exception ex)
            {
                var controller = MyBeamOpClient.Instance;
                // Frame 0 of the exception's trace is the method that threw; frame 1 of a new
                // trace is the method that called TryParseResource. Both are put into the log
                // line.
                MethodBase methodBase = new StackTrace(ex, true).GetFrame(0)?.GetMethod();
                MethodBase methodBaseprev = new StackTrace().GetFrame(1)?.GetMethod();

                controller?.ManagedLog(4, string.Format("[{0}][{1}]{2}\r\n{3}", methodBaseprev, methodBase, ex.Message, ex.StackTrace));
            }
            return tmp;
        }

        /// <summary>
        /// Same lookup and logging as TryParseResource, but returns the raw object, and null on
        /// failure. MeasureString uses it to fetch the font family.
        /// </summary>
        private object TryParseResourceObj(object resourceName)
        {
            object tmp = null;
            try
            {
                tmp = Application.Current.FindResource(resourceName);
            }
            catch (Exception ex)
            {
                var controller = MyBeamOpClient.Instance;
                MethodBase methodBase = new StackTrace(ex, true).GetFrame(0)?.GetMethod();
                MethodBase methodBaseprev = new StackTrace().GetFrame(1)?.GetMethod();

                controller?.ManagedLog(4, string.Format("[{0}][{1}]{2}\r\n{3}", methodBaseprev, methodBase, ex.Message, ex.StackTrace));
            }
            return tmp;
        }

    }
}
