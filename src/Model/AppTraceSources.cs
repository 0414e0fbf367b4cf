/*
 * A single shared TraceSource for the app, reached through Instance.AppSource.
 */
namespace garvafen.Model
{
    using System.Diagnostics;

    /// <summary>
    /// The application's trace source.
    /// </summary>
    public class AppTraceSources
    {
        public static AppTraceSources Instance { get; } = new AppTraceSources();

        public AppTraceSource AppSource { get; } = new AppTraceSource("DalviLio App");
    }

    public class AppTraceSource : TraceSource
    {
        /// <summary>
        /// With SourceLevels.Information, Verbose messages are filtered out, while Information,
        /// Warning, Error and Critical messages pass.
        /// </summary>
        public AppTraceSource(string name) : base(name, SourceLevels.Information)
        {
        }

        /// <summary>
        /// The format and args are passed to TraceInformation, so the text uses composite
        /// formatting such as "{0}".
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            this.TraceInformation(format, args);
        }
    }
}
