/*
 * WebClient variant whose every created request gets a Timeout of 20 × 1000 = 20,000 milliseconds.
 */
using System;

namespace garvafen.ViewModel {
    using System.Net;
    public class MyWebClient : WebClient {
        protected override WebRequest GetWebRequest(Uri uri) {
            var w = base.GetWebRequest(uri);
            w.Timeout = 20 * 1000;
            return w;
        }
    }
}
