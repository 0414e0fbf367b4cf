/*
 * Turns the receiver SDK's callbacks into notifications for the app through one lazily created
 * client. Three callbacks (frame buffer, remote view enabled, video size) replace
 * NotifyBeamOpPropertyChange, which raises PropertyChanged for bound view models. Those listeners
 * tell the callbacks apart by PropertyName. The other callbacks become NotificationMessages on the
 * MvvmLight messenger. Their payload is behind a GCHandle that lives only while Send delivers the
 * message.
 */
namespace garvafen.Model
{
    using BeamOp;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The app's one SDK client: frame, enable and size callbacks become NotifyBeamOpPropertyChange,
    /// the receiver's other events become NotificationMessages.
    /// </summary>
    public class MyBeamOpClient : ManagedBeamOpClient, INotifyPropertyChanged
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the client once, on the first read of Instance, and by default
        /// does so in a thread-safe way.
        /// </summary>
        private static readonly Lazy<MyBeamOpClient> instance = new Lazy<MyBeamOpClient>(() => new MyBeamOpClient());
        private BeamOpProperty _notifyBeamOpPropertyChange;

        public event PropertyChangedEventHandler PropertyChanged;

        public static MyBeamOpClient Instance
        {
            get { return instance.Value; }
        }

        public BeamOpProperty NotifyBeamOpPropertyChange
        {
            get { return this._notifyBeamOpPropertyChange; }
            // Each callback builds a new BeamOpProperty, so every callback raises PropertyChanged,
            // even one with values equal to the previous callback.
            private set
            {
                this._notifyBeamOpPropertyChange = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NotifyBeamOpPropertyChange"));
            }
        }

        public override void OnReceivedRemoteViewBufferPtr(IntPtr buffer, int size)
        {
            // Only the pointer and size are stored, and this code copies none of the bytes. A
            // listener uses the pointer as the SDK allows.
            this.NotifyBeamOpPropertyChange = new BeamOpProperty() { PropertyName = "OnReceivedRemoteViewBufferPtr", RvBufferPtr = buffer, DataSize = size };
        }

        public override void OnRemoteViewEnabled(uint clientID, bool enabled)
        {
            this.NotifyBeamOpPropertyChange = new BeamOpProperty() { PropertyName = "OnRemoteViewEnabled", ClientID = clientID, PropertyValue = enabled };
        }

        public override void OnStreamServiceHandleVideoSizeChanged(int width, int height)
        {
            this.NotifyBeamOpPropertyChange = new BeamOpProperty() { PropertyName = "OnStreamServiceHandleVideoSizeChanged", Width = width, Height = height };
        }

        public override void OnRemoteViewResolution(int width, int height)
        {
            // No type is given, so the Tuple goes out as eObject, and recipients cast the handle
            // target to Tuple<int, int>.
            SendNotificationMessage(new Tuple<int, int>(width, height), "UpdateRViewWidthHeight");
        }

        public override void OnRemoteViewDeviceName(string deviceName)
        {
            SendNotificationMessage(deviceName, "UpdateRVDeviceName", NotificationMessage.eMsgType.eString);
        }

        public override void OnRemoteViewNoBuffer(bool noBuffer)
        {
            SendNotificationMessage(noBuffer, "NoRViewBuffer", NotificationMessage.eMsgType.eBoolean);
        }

        public override void OnRemoteViewStartedByServer()
        {
            SendNotificationMessage(true, "StartRVStreambyServer", NotificationMessage.eMsgType.eBoolean);
        }

        public override void OnRemoteViewStoppedByServer()
        {
            SendNotificationMessage(true, "StopRVStreambyServer", NotificationMessage.eMsgType.eBoolean);
        }

        public override void OnRemoteViewStoppedUnexpected()
        {
            SendNotificationMessage(true, "StopRVStreamUnexpected", NotificationMessage.eMsgType.eBoolean);
        }

        public override void OnLoginCodeStatus(string status)
        {
            SendNotificationMessage(status, "LoginCodeStatusUpdate", NotificationMessage.eMsgType.eString);
        }

        /// <summary>
        /// The GCHandle keeps the payload reachable and gives it a pointer form.
        /// Messenger.Default.Send calls the registered recipients synchronously. Disposing then
        /// frees the handle, so any recipient must read MsgContent's target before its handler
        /// returns.
        /// </summary>
        internal static void SendNotificationMessage(object target, string msgName, NotificationMessage.eMsgType msgType = NotificationMessage.eMsgType.eObject)
        {
            using (var handle = new GCHandleProvider(target))
            {
                var msgObject = new NotificationMessage() { MsgName = msgName, MsgType = msgType, MsgContent = handle.Pointer };
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msgObject);
            }
        }
    }
}
