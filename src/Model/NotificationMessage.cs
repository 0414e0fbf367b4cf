namespace garvafen.Model
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A message sent through the messenger; its content is a GCHandle pointer to the payload.
    /// </summary>
    public class NotificationMessage
    {
        public enum eMsgType
        {
            eBoolean,
            eString,
            eObject
        }

        public string MsgName { get; set; }
        public eMsgType MsgType { get; set; }
        public IntPtr MsgContent { get; set; }
    }

    /// <summary>
    /// Holds a GCHandle to a payload while a message is sent, and frees it when disposed.
    /// </summary>
    public class GCHandleProvider : IDisposable
    {
        private GCHandle handle;

        public GCHandleProvider(object target)
        {
            this.handle = GCHandle.Alloc(target);
        }

        public IntPtr Pointer
        {
            get { return GCHandle.ToIntPtr(this.handle); }
        }

        public void Dispose()
        {
            if (this.handle.IsAllocated)
            {
                this.handle.Free();
            }
        }
    }
}
