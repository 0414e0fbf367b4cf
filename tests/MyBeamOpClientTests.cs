/*
 * Checks the two ways MyBeamOpClient passes on SDK callbacks. A frame callback must show up as the
 * NotifyBeamOpPropertyChange property, and a login code status must reach messenger recipients
 * with its string. Both tests use the shared singleton and the default messenger, so each removes
 * its own subscription afterwards.
 */
namespace garvafen.Tests
{
    using garvafen.Model;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Xunit;

    public class MyBeamOpClientTests
    {
        [Fact]
        public void FrameCallbackRaisesThePropertyTheRemoteViewReads()
        {
            var client = MyBeamOpClient.Instance;
            BeamOpProperty seen = null;
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                // Reading the value by reflection from the event's property name works the way a
                // data binding does.
                var value = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
                if (e.PropertyName == "NotifyBeamOpPropertyChange")
                {
                    seen = value as BeamOpProperty;
                }
            };
            client.PropertyChanged += handler;
            // The pointer 4096 is never dereferenced; the size is 5760 × 1080 = 6,220,800 bytes.
            client.OnReceivedRemoteViewBufferPtr(new IntPtr(4096), 5760 * 1080);
            // Unsubscribing keeps this handler from running during other tests that use the same
            // Instance.
            client.PropertyChanged -= handler;

            Assert.Equal("OnReceivedRemoteViewBufferPtr", seen.PropertyName);
            Assert.Equal(new IntPtr(4096), seen.RvBufferPtr);
            Assert.Equal(5760 * 1080, seen.DataSize);
        }

        [Fact]
        public void ServerEventReachesTheMessengerWithItsPayload()
        {
            string status = null;
            var recipient = new object();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<NotificationMessage>(recipient, msg =>
            {
                if (msg.MsgName == "LoginCodeStatusUpdate")
                {
                    // The target can be read only inside the handler, because
                    // SendNotificationMessage frees the handle when Send returns.
                    status = ((GCHandle)msg.MsgContent).Target as string;
                }
            });
            MyBeamOpClient.Instance.OnLoginCodeStatus("Wrong login code");
            // Unregistering removes this recipient from the shared default messenger before the
            // assertion.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(recipient);
            Assert.Equal("Wrong login code", status);
        }
    }
}
