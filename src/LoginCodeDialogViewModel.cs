/*
 * View model for a login code dialog whose text fields are bound through property setters that
 * each raise change notification. The constructor registers for messenger notifications, picks a
 * random FocusColor and loads the label strings from application resources. A later
 * "LoginCodeStatusUpdate" message replaces ErrorStatus with a string held in a GCHandle. Failed
 * resource lookups leave the label empty and are logged through MyBeamOpClient when an instance
 * exists.
 */
using garvafen.Model;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace garvafen.ViewModel {
    class LoginCodeDialogViewModel : ViewModelBase, INotifyPropertyChanged {
        public string ErrorStatus {
            get {
                return _error_status;
            }
            set {
                _error_status = value;
                OnPropertyChanged("ErrorStatus");
            }
        }

        /// <summary>
        /// Starts empty, so a bound view shows no error text until the first status update arrives.
        /// </summary>
        private string _error_status = "";
        private FocusColor _focus_color;
        private string _login_code;
        private string _btn_ok;
        private string _btn_cancel;

        public FocusColor focusColor {
            get {
                return _focus_color; 
            }
            set {
                _focus_color = value;
                OnPropertyChanged("focusColor");
            }
        }
        
        public LoginCodeDialogViewModel() {
            // Registration comes first so status messages sent while the dialog is still loading
            // its labels are not missed.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<NotificationMessage>(this, HandleMessage);
            var r = new Random();
            // The upper bound is exclusive, so the cast receives 0, 1 or 2.
            this.focusColor = (FocusColor)r.Next(0,3);
            AppTraceSources.Instance.AppSource
                .WriteLine(" FocusColor {0}", focusColor);
            this.LoginCode = TryParseResource("LOGIN_CODE");
            this.BtnOK = TryParseResource("OK");
            this.BtnCancel = TryParseResource("CANCEL");
        }

        public string BtnOK {
            get {
                return _btn_ok;
            }
            set {
                _btn_ok = value;
                OnPropertyChanged("BtnOK");
            }
        }
        
        public string BtnCancel {
            get {
                return _btn_cancel;
            }
            set {
                _btn_cancel = value;
                OnPropertyChanged("BtnCancel");
            }
        }
        
        public string LoginCode {
            get {
                return _login_code;
            }

            set {
                _login_code = value;
                OnPropertyChanged("LoginCode");
            }
        }

        private void HandleMessage(NotificationMessage msgobj) {
            if (msgobj.MsgName == "LoginCodeStatusUpdate") {
                // Unboxing throws InvalidCastException if the content is not a GCHandle; a target
                // that is not a string yields a null ErrorStatus.
                var handle = (GCHandle)msgobj.MsgContent;
                this.ErrorStatus = handle.Target as string;
            }
        }
        /// <summary>
        /// Returns the string resource under the key, or an empty string when the key is missing or
        /// the resource is not a string, since both failures throw and are caught.
        /// </summary>
        private string TryParseResource(string resourceName) {
            var result = string.Empty;
            try {
                result = (string)Application
                          .Current
                          .FindResource(resourceName);
            } catch (Exception ex) {
                // Logs at level 4 the calling method (frame 1 of the current stack), the method
                // that threw (frame 0 of the exception's stack), the message and the full trace.
                MyBeamOpClient.Instance
                        ?.ManagedLog(
                            4,
                            string.Format("[{0}][{1}]{2}\r\n{3}",
                            new System.Diagnostics.StackTrace()
                            .GetFrame(1)
                            ?.GetMethod(),
                            new System.Diagnostics.StackTrace(ex, true)
                            .GetFrame(0)
                            ?.GetMethod(),
                            ex.Message,
                            ex.StackTrace));
            }
            return result;
        }
    }
}
