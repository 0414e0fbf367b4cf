/*
 * Drives a remote-view window that shows either a logo or live frames copied from a native buffer
 * into a WriteableBitmap, along with an on-screen text and a stop flag. Control enters two ways:
 * messenger notifications handled by HandleMessage, and PropertyChanged events from the shared
 * MyBeamOpClient instance, which Initialize subscribes to. Frame geometry lives in ImageWidth,
 * ImageHeight and ImageStride, and a size mismatch triggers IsBufferSizeChanged, which rebuilds
 * the bitmap on the UI dispatcher. Initialize must run before frames arrive so that _bitmap and
 * the stride exist, and Close or Dispose detaches from the client.
 */
namespace garvafen.ViewModel
{
    using garvafen.Properties;
    using garvafen.Model;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;
    using System.Threading;

    /// <summary>
    /// Raises notifications through OnPropertyChanged. ImageSource has no backing field, so its
    /// notifications come from IsNeedRender, bUseLogo and the frame handler.
    /// </summary>
    public class RemoteViewWindowViewModel : ViewModelBase, INotifyPropertyChanged, IDisposable
    {
        private MyBeamOpClient mybeamopclient;
        private string _DeviceName;
        private byte[] _buffer;
        private bool _bUseLogo;
        private bool _bStopOSD;
        /// <summary>
        /// Taken only around the video-size-change update of IsBufferSizeChanged.
        /// </summary>
        private Mutex mUpdateMtx = new Mutex();
        private bool _IsInitialized = false;
        /// <summary>
        /// Starts as the disabled message and is resolved when the object is constructed, so
        /// Application.Current must already exist then.
        /// </summary>
        private string _TextOSD = (string)Application.Current.FindResource("REMOTE_VIEW_DISABLED");
        private bool _Shutdown = false;
        private bool _IsNeedRender = false;
        private int _ImageWidth = 1920;
        private int _ImageHeight = 1080;
        /// <summary>
        /// Stays zero until BitsPerPixel or a width change sets it. The first nonzero stride comes
        /// from InitializeBitmap setting BitsPerPixel.
        /// </summary>
        private int _ImageStride = 0;
        private int _BitsPerPixel = 0;
        private bool _IsBufferSizeChanged = false;

        /// <summary>
        /// Receives the live frames. InitializeBitmap replaces this object, and bindings pick up
        /// the new one only after an ImageSource notification.
        /// </summary>
        public WriteableBitmap _bitmap = null;
        /// <summary>
        /// Loaded once from the packaged resource and returned by ImageSource while bUseLogo is
        /// set.
        /// </summary>
        public WriteableBitmap ImageSource_Logo { get; } = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/Resources/BelvefenLogo.png")));

        public RemoteViewWindowViewModel() : base()
        {
            // Routes every NotificationMessage from the default messenger to HandleMessage.
            Messenger.Default.Register<NotificationMessage>(this, HandleMessage);
        }

        public string DeviceName
        {
            get
            {
                return this._DeviceName;
            }

            set
            {
                this._DeviceName = value;
                this.OnPropertyChanged("DeviceName");
            }
        }

        private void HandleMessage(NotificationMessage msgobj)
        {
            // Each message carries its payload in a GCHandle. The case decides the type of Target:
            // a width/height Tuple, a device name string, or a bool.
            GCHandle objectHandle = (GCHandle)msgobj.MsgContent;
            switch (msgobj.MsgName)
            {
                case "UpdateRViewWidthHeight":
                    var ImageW_H = (Tuple<int, int>)objectHandle.Target;

                    // Assigning the width also recomputes the stride as width * 3, but the bitmap
                    // is not rebuilt here.
                    if (this.ImageWidth != ImageW_H.Item1 || this.ImageHeight != ImageW_H.Item2)
                    {
                        this.ImageWidth = ImageW_H.Item1;
                        this.ImageHeight = ImageW_H.Item2;
                    }
                    ImageW_H = null;
                    // Clears the handle's target after reading it; the handle itself is not freed
                    // here.
                    if (objectHandle.IsAllocated)
                        objectHandle.Target = null;
                    break;
                case "UpdateRVDeviceName":
                    this.DeviceName = (string)objectHandle.Target;
                    this.bUseLogo = true;
                    break;
                case "NoRViewBuffer":
                    this.bUseLogo = (bool)objectHandle.Target;
                    break;
                case "StartRVStreambyServer":
                    this.bUseLogo = true;
                    this.bStopOSD = false;
                    // If the resource lookup throws, TryParseResource yields an empty string and
                    // that empty string becomes the text.
                    this.TextOSD = TryParseResource("REMOTE_VIEW_DISABLED", "HandleMessage");
                    break;
                case "StopRVStreambyServer":
                    this.bUseLogo = true;
                    this.bStopOSD = true;
                    break;
                case "StopRVStreamUnexpected":
                    this.TextOSD = TryParseResource("REMOTE_VIEW_DISCONNECTED", "RemoteViewWindow");
                    this.bUseLogo = true;
                    this.bStopOSD = true;
                    break;
                case "CloseMainWindow":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Changes to this property raise no notification.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this._IsInitialized;
            }

            set
            {
                if (this._IsInitialized != value)
                {
                    this._IsInitialized = value;
                }
            }
        }

        public uint ClientID
        {
            get;
            set;
        }

        public string TextOSD
        {
            get
            {
                return this._TextOSD;
            }

            set
            {
                this._TextOSD = value;
                this.OnPropertyChanged("TextOSD");
            }
        }

        /// <summary>
        /// Returns false if any step throws, and the steps before it stay applied.
        /// </summary>
        public Boolean Initialize(string deviceName, uint clientID = 0, uint streamID = 0)
        {
            Boolean bInitOK = true;

            try
            {
                if (this.IsInitialized == true)
                {
                    this.IsInitialized = false;
                }

                this.DeviceName = deviceName;
                this.ClientID = clientID;
                this.mybeamopclient = MyBeamOpClient.Instance;
                // Removing the handler before adding it keeps repeated Initialize calls from
                // attaching it twice, which would process each event twice.
                this.mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;
                this.mybeamopclient.PropertyChanged += OnBeamOpModelPropertyChanged;

                // If the width is already 1920 this assignment changes nothing, so the stride can
                // still be zero here; InitializeBitmap fills it in through BitsPerPixel.
                this.ImageWidth = 1920;
                this.ImageHeight = 1080;

                InitializeBitmap();
                this.IsNeedRender = true;
                this.bUseLogo = true;
                this.bStopOSD = false;
                this.IsInitialized = true;
            }
            catch (Exception)
            {
                bInitOK = false;
            }

            return bInitOK;
        }

        public RemoteViewWindowViewModel(string deviceName, BeamOp.ManagedContentID managedContentID)
        {

        }

        private void OnBeamOpModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads the named property by reflection on every event, before the name is checked.
            // GetProperty returns null for a name with no matching public property, and then
            // GetValue throws.
            var pPropertyValue = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);

            if (e.PropertyName == "NotifyBeamOpPropertyChange")
            {
                var beamOpModel = pPropertyValue as BeamOpProperty;
                switch (beamOpModel.PropertyName)
                {
                    case "OnReceivedRemoteViewBufferPtr":
                        // Frames that arrive after Close are dropped.
                        if (Shutdown == true)
                        {
                            return;
                        }
                        if (beamOpModel.RvBufferPtr != IntPtr.Zero)
                        {
                            this.bUseLogo = false;
                            this.bStopOSD = false;
                            // The frame size must equal stride * height. Example: width 1920 gives
                            // stride 5760, and at height 1080 that is 6,220,800 bytes. A
                            // 4,147,200-byte frame mismatches, so height becomes 4,147,200 / 5760
                            // = 720, the bitmap is rebuilt and this frame is skipped.
                            if (beamOpModel.DataSize != ImageStride * ImageHeight)
                            {
                                // When DataSize or the stride is zero, the height is kept, but the
                                // rebuild still runs and the frame is still skipped.
                                if (beamOpModel.DataSize != 0 && ImageStride != 0)
                                {
                                    ImageHeight = beamOpModel.DataSize / ImageStride;
                                    this.mybeamopclient.ManagedLog(4, "[OnBeamOpModelPropertyChanged][OnReceivedRemoteViewBufferPtr]IsBufferSizeChanged");
                                }
                                else
                                    this.mybeamopclient.ManagedLog(4, string.Format("[OnBeamOpModelPropertyChanged][OnReceivedRemoteViewBufferPtr]DataSize({0}) * ImageStride({1}) is zero.", beamOpModel.DataSize, ImageStride));

                                this.IsBufferSizeChanged = true;
                                return;
                            }
                            // WritePixels must run on the UI thread that owns the bitmap. Invoke
                            // blocks until the copy finishes, so the native buffer is read before
                            // this handler returns.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                _bitmap.WritePixels(new Int32Rect(0, 0, ImageWidth, ImageHeight), beamOpModel.RvBufferPtr, beamOpModel.DataSize, ImageStride);
                            }));
                            // Needed because bUseLogo notifies only when it turns true. This
                            // notification moves the binding from the logo to _bitmap.
                            this.OnPropertyChanged("ImageSource");
                        }
                        else
                        {
                            // A zero buffer pointer falls back to the logo.
                            this.bUseLogo = true;
                        }
                        break;
                    case "OnRemoteViewEnabled":
                        // Events for other clients are ignored. ClientID comes from Initialize and
                        // defaults to 0.
                        if (ClientID == beamOpModel.ClientID)
                        {
                            if (beamOpModel.PropertyValue)
                            {
                                this.bStopOSD = false;
                            }
                            else
                            {
                                this.TextOSD = TryParseResource("REMOTE_VIEW_DISABLED", "OnBeamOpModelPropertyChanged");
                                this.bStopOSD = true;
                            }
                        }
                        break;
                    case "OnStreamServiceHandleVideoSizeChanged":
                        // Assigning the width recomputes the stride, and the rebuild follows
                        // through IsBufferSizeChanged.
                        this.ImageWidth = beamOpModel.Width;
                        this.ImageHeight = beamOpModel.Height;

                        // While the mutex is held, the setter synchronously rebuilds the bitmap
                        // through the dispatcher.
                        mUpdateMtx.WaitOne();
                        this.IsBufferSizeChanged = true;
                        mUpdateMtx.ReleaseMutex();
                        break;
                    default:
                        break;
                }
            }
        }

        #region IDisposable members

        /// <summary>
        /// Only detaches from the client; the messenger registration and the bitmap stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            if (mybeamopclient != null)
                this.mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;
        }
        #endregion

        internal void Close()
        {
            // Setting Shutdown makes the frame handler drop buffers. Clearing IsNeedRender raises
            // ImageSource, so the view shows nothing.
            this.Shutdown = true;
            this.IsNeedRender = false;

            if (mybeamopclient != null)
                this.mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;
        }

        public bool Shutdown
        {
            get
            {
                return this._Shutdown;
            }

            set
            {
                if (this._Shutdown != value)
                {
                    this._Shutdown = value;
                    this.OnPropertyChanged("Shutdown");
                }
            }
        }

        public bool IsNeedRender
        {
            get
            {
                return this._IsNeedRender;
            }
            set
            {
                if (this._IsNeedRender != value)
                {
                    this._IsNeedRender = value;
                    this.OnPropertyChanged("ImageSource");
                }
            }
        }

        public int ImageWidth
        {
            get
            {
                return this._ImageWidth;
            }
            set
            {
                if (this._ImageWidth != value)
                {
                    this._ImageWidth = value;
                    // The stride is width * 3 bytes in both branches, matching 24-bit pixels with
                    // no row padding; for example, width 1921 gives 5763.
                    if ((this._ImageWidth % 2) == 1)
                        this.ImageStride = this._ImageWidth * 3;
                    else
                        this.ImageStride = this._ImageWidth * 3;
                }
            }
        }

        public int ImageHeight
        {
            get
            {
                return this._ImageHeight;
            }
            set
            {
                if (this._ImageHeight != value)
                {
                    this._ImageHeight = value;
                }
            }
        }

        public int ImageStride
        {
            get
            {
                return this._ImageStride;
            }
            set
            {
                if (this._ImageStride != value)
                {
                    this._ImageStride = value;
                }
            }
        }

        public int BitsPerPixel
        {
            get
            {
                return this._BitsPerPixel;
            }
            set
            {
                if (this._BitsPerPixel != value)
                {
                    this._BitsPerPixel = value;
                    // The stride is set to width * 3 whatever the new bit depth is. This is what
                    // first gives the stride a nonzero value after Initialize.
                    this.ImageStride = this.ImageWidth * 3;
                }
            }
        }

        public bool IsBufferSizeChanged
        {
            get
            {
                return this._IsBufferSizeChanged;
            }

            // Works as a one-shot trigger: setting it true rebuilds the bitmap, and
            // InitializeBitmap sets it back to false so the next change is noticed. Setting it
            // true while it is already true does nothing.
            set
            {
                if (this._IsBufferSizeChanged != value)
                {
                    this._IsBufferSizeChanged = value;
                    if (this._IsBufferSizeChanged == true)
                    {
                        InitializeBitmap();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when rendering is off, the logo while bUseLogo is set, and otherwise the
        /// live bitmap, which is null before Initialize.
        /// </summary>
        public WriteableBitmap ImageSource
        {
            get
            {
                if (IsNeedRender == true)
                {
                    if (bUseLogo == true)
                    {
                        return ImageSource_Logo;
                    }
                    else
                    {
                        return _bitmap;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public bool bUseLogo
        {
            get
            {
                return _bUseLogo;
            }

            set
            {
                if (_bUseLogo != value)
                {
                    _bUseLogo = value;
                    // Only the switch to the logo notifies. The switch to frames is announced by
                    // the frame handler after the pixels are written.
                    if (_bUseLogo == true)
                    {
                        OnPropertyChanged("ImageSource");
                    }
                }
            }
        }
        public bool bStopOSD
        {
            get
            {
                return _bStopOSD;
            }

            set
            {
                if (_bStopOSD != value)
                {
                    _bStopOSD = value;
                    this.OnPropertyChanged("bStopOSD");
                }
            }
        }

        /// <summary>
        /// Runs through the UI dispatcher, synchronously when already on it, so the bitmap belongs
        /// to the rendering thread. Order matters: setting BitsPerPixel updates ImageStride before
        /// _buffer is sized as stride * height, for example 5760 * 1080 = 6,220,800 bytes.
        /// </summary>
        private void InitializeBitmap()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _bitmap = new WriteableBitmap(this.ImageWidth, this.ImageHeight, 96, 96, PixelFormats.Rgb24, null);
                BitsPerPixel = _bitmap.Format.BitsPerPixel;

                _buffer = new byte[this.ImageStride * this.ImageHeight];

                IsBufferSizeChanged = false;
            }));
        }

        /// <summary>
        /// Returns the string resource, or an empty string after logging if FindResource throws;
        /// sClass only tags the log line. Logging goes through mybeamopclient, so Initialize must
        /// have run first.
        /// </summary>
        private string TryParseResource(string resourceName, string sClass)
        {
            string sResult = string.Empty;

            try
            {
                sResult = (string)Application.Current.FindResource(resourceName);
            }
            catch (Exception ex)
            {
                mybeamopclient.ManagedLog(4, "[" + sClass + "][TryParseResource]" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return sResult;
        }
    }
}
