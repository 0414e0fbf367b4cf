/*
 * Checks the update server for a newer version of the app and keeps the server's answer in static
 * properties. IsOTAAvailable runs one blocking HTTP GET of "version", relative to the OtaServer
 * setting, and parses the JSON. It maps network, HTTP and parse failures to result codes. It
 * compares the offered version with the executing assembly's version. The version, URL, signature
 * and file name are written only when a newer version is found.
 */
namespace garvafen.Model
{
    using garvafen.Properties;
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;

    /// <summary>
    /// Asks the update server, whose address is the OtaServer setting, for the newest version and
    /// keeps its answer: version, download address, signature and package file name.
    /// </summary>
    public static class OTAManager
    {
        public enum OtaResult
        {
            eNone,
            eOK,
            eUptodate,
            eNetworkError,
            eServerReject,
            eServerError
        }

        [DataContract]
        private class OtaAnswer
        {
            [DataMember(Name = "version")]
            public string Version { get; set; }

            [DataMember(Name = "url")]
            public string Url { get; set; }

            [DataMember(Name = "sign")]
            public string Sign { get; set; }
        }

        public static OtaResult OTAResult { get; private set; }
        public static bool IsOTAUpdate { get; private set; }
        public static string OTAVer { get; private set; }
        public static string OTADownloadURL { get; private set; }
        public static string OTASign { get; private set; }
        public static string OTADownloadFileName { get; private set; }

        public static bool IsOTAAvailable()
        {
            OTAResult = Ask();
            // IsOTAUpdate is true only for eOK; up to date and every error code leave it false.
            IsOTAUpdate = OTAResult == OtaResult.eOK;
            return IsOTAUpdate;
        }

        private static OtaResult Ask()
        {
            OtaAnswer answer;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(Settings.Default.OtaServer), "version"));
                request.Method = "GET";
                request.Accept = "application/json";
                // The timeout is in milliseconds. After 5 seconds the request fails with a
                // WebException that has no response, which is then reported as eNetworkError.
                request.Timeout = 5000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    // GetResponse throws WebException for non-success HTTP codes, so this line
                    // reads only 2xx bodies. A body that is not JSON throws
                    // SerializationException.
                    answer = (OtaAnswer)new DataContractJsonSerializer(typeof(OtaAnswer)).ReadObject(stream);
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    return OtaResult.eNetworkError;
                }
                // Any HTTP answer below 500 (404, for example) is a rejection, and 500 or above
                // (503, for example) is a server error.
                return (int)response.StatusCode < 500 ? OtaResult.eServerReject : OtaResult.eServerError;
            }
            catch (SerializationException)
            {
                return OtaResult.eServerError;
            }

            Version version;
            // Any missing field, or a version that Version.TryParse can't read, counts as a server
            // error.
            if (answer == null || !Version.TryParse(answer.Version, out version) || string.IsNullOrEmpty(answer.Url) || string.IsNullOrEmpty(answer.Sign))
            {
                return OtaResult.eServerError;
            }
            if (version <= Assembly.GetExecutingAssembly().GetName().Version)
            {
                return OtaResult.eUptodate;
            }
            // These are set only on eOK. Every other result leaves the values of the last
            // successful check unchanged.
            OTAVer = answer.Version;
            OTADownloadURL = answer.Url;
            OTASign = answer.Sign;
            // The file name is the last segment of the URL's path, so ".../pkg/DalviLio.msi.zip"
            // gives "DalviLio.msi.zip".
            OTADownloadFileName = Path.GetFileName(new Uri(answer.Url).LocalPath);
            return OtaResult.eOK;
        }
    }
}
