// Stand-in for the maker's BeamOp SDK, the native library that talks to the meeting-room receiver.
// It cannot be had here: this replacement keeps the members the app calls. ManagedVerifySignature
// really checks an RSA SHA-256 signature against the public half of the key pair whose private half
// the update-server stand-in (stubs/OtaServer) signs with. The On... callbacks are the ones the
// receiver would raise; with no receiver here nothing calls them.
namespace BeamOp
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    public class ManagedContentID
    {
    }

    public class ManagedBeamOpClient : IDisposable
    {
        private const string PublicKeyModulus =
            "uO24C3kitTg+W7G9zX3u4+fLhmvRM2HJYUT4ra0fI0nOXJQbd89jNlbknsdYhqm9UFBQzhHi0Q7IKH9Rro4KnzhsGs/g2QKb8/5YJ47KxXgeqdp9UgoZqHBkGC7OcBuEq7DnM4XovmAfg0hYnWCpYUEejetfulaHZctBXT57LO4mT/dhrqHMtru87eclMQydAe3XWUlm0/RQ1RReCg4U8Mhm997GecqGqVmlkq0UFC6dJRyUwifEux+WNLwsXxJrC9iLqZhrXORjWKQOVuy7z2dGpQZ52vafLycCbcXs58l9WnVzVzSzHh9oxaDQ7IYcBZhPFw5/hXH5bGcxmypr7Q==";

        public void ManagedLog(int level, string message)
        {
            Trace.WriteLine(string.Format("[BeamOp][{0}] {1}", level, message));
        }

        public bool ManagedVerifySignature(IntPtr data, int dataSize, IntPtr signature, int signatureSize)
        {
            var dataBytes = new byte[dataSize];
            var signatureBytes = new byte[signatureSize];
            Marshal.Copy(data, dataBytes, 0, dataSize);
            Marshal.Copy(signature, signatureBytes, 0, signatureSize);
            using (var rsa = RSA.Create())
            {
                rsa.ImportParameters(new RSAParameters
                {
                    Modulus = Convert.FromBase64String(PublicKeyModulus),
                    Exponent = new byte[] { 1, 0, 1 }
                });
                return rsa.VerifyData(dataBytes, signatureBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        public virtual void Dispose()
        {
            ManagedLog(1, "client released");
        }

        public virtual void OnReceivedRemoteViewBufferPtr(IntPtr buffer, int size) { }

        public virtual void OnRemoteViewEnabled(uint clientID, bool enabled) { }

        public virtual void OnStreamServiceHandleVideoSizeChanged(int width, int height) { }

        public virtual void OnRemoteViewResolution(int width, int height) { }

        public virtual void OnRemoteViewDeviceName(string deviceName) { }

        public virtual void OnRemoteViewNoBuffer(bool noBuffer) { }

        public virtual void OnRemoteViewStartedByServer() { }

        public virtual void OnRemoteViewStoppedByServer() { }

        public virtual void OnRemoteViewStoppedUnexpected() { }

        public virtual void OnLoginCodeStatus(string status) { }
    }
}
