namespace garvafen.Model
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// The application's trace source, and the marker file that puts the update check in test mode.
    /// </summary>
    public class AppTraceSources
    {
        private const string OtaTestLocalFile = "OtaTestLocalFile";

        public static AppTraceSources Instance { get; } = new AppTraceSources();

        public AppTraceSource AppSource { get; } = new AppTraceSource("DalviLio App");

        public static bool IsOtaTestLocalFileExist()
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OtaTestLocalFile));
        }
    }

    public class AppTraceSource : TraceSource
    {
        public AppTraceSource(string name) : base(name, SourceLevels.Information)
        {
        }

        public void WriteLine(string format, params object[] args)
        {
            this.TraceInformation(format, args);
        }
    }
}
