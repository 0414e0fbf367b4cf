/*
 * Gets a Windows known folder's path from the shell, here the Downloads folder, and returns it as
 * a managed string.
 */
namespace garvafen.Model
{
    using System;
    using System.Runtime.InteropServices;

    public enum KnownFolder
    {
        Downloads
    }

    /// <summary>
    /// The path of a Windows known folder, asked of the shell.
    /// </summary>
    public static class KnownFolders
    {
        private static readonly Guid DownloadsId = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        public static string GetPath(KnownFolder knownFolder)
        {
            IntPtr outPath;
            // SHGetKnownFolderPath returns an HRESULT, and a negative value means failure. Every
            // call asks for the Downloads folder id.
            int result = SHGetKnownFolderPath(DownloadsId, 0, IntPtr.Zero, out outPath);
            if (result < 0)
            {
                // ThrowExceptionForHR turns the failure code into the matching .NET exception, so
                // the method never returns on a failed call.
                Marshal.ThrowExceptionForHR(result);
            }
            try
            {
                return Marshal.PtrToStringUni(outPath);
            }
            finally
            {
                // The shell allocates the returned string with CoTaskMemAlloc, so the caller must
                // free it. The finally block frees it only after PtrToStringUni has copied it into
                // a managed string.
                Marshal.FreeCoTaskMem(outPath);
            }
        }

        [DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
    }
}
