// Part of the stand-in for the Unity engine (not Unity's code): UnityEngine.Networking.UnityWebRequest GET
// over http(s) and file://, on a background thread.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest mRequest;
        internal override bool CheckDone() { return mRequest.mDone; }
    }

    public class DownloadHandler
    {
        byte[] mData;
        public string text { get { return mData == null ? null : Encoding.UTF8.GetString(mData).TrimStart('\uFEFF'); } }
        internal virtual void Receive(Stream s)
        {
            MemoryStream ms = new MemoryStream();
            s.CopyTo(ms);
            mData = ms.ToArray();
        }
    }

    // Creates its file when constructed, as Unity does, and writes the body to it; Unity throws ArgumentException for a path it cannot create.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string mPath;
        public DownloadHandlerFile(string path)
        {
            if (path.IndexOfAny("<>\"|?*".ToCharArray()) >= 0 || path.LastIndexOf(':') > 1) throw new ArgumentException("Cannot create file " + path);
            mPath = path;
            File.Create(mPath).Dispose();
        }
        internal override void Receive(Stream s) { using (FileStream f = File.Create(mPath)) s.CopyTo(f); }
    }

    // Disposable as in Unity: a disposed request no longer hands on its download handler.
    public class UnityWebRequest : IDisposable
    {
        readonly string mUrl;
        internal volatile bool mDone;
        volatile bool mDisposed;
        DownloadHandler mHandler;
        volatile string mError;
        volatile bool mHttpError;

        public UnityWebRequest(string url) { mUrl = url; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandler() }; }

        public DownloadHandler downloadHandler
        {
            get { if (mDisposed) throw new ObjectDisposedException("UnityWebRequest"); return mHandler; }
            set { mHandler = value; }
        }
        public void Dispose() { mDisposed = true; }
        public int timeout { get; set; }
        public string error { get { return mError; } }
        public bool isHttpError { get { return mHttpError; } }
        public bool isNetworkError { get { return mError != null && !mHttpError; } }

        /// <summary>
        /// Each call starts one more background thread here; Unity throws InvalidOperationException
        /// when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            new Thread(Run) { IsBackground = true }.Start();
            return new UnityWebRequestAsyncOperation { mRequest = this };
        }

        void Run()
        {
            try
            {
                Uri u;
                if (!Uri.TryCreate(mUrl, UriKind.Absolute, out u)) mError = "Malformed URL";
                else if (u.IsFile && !File.Exists(u.LocalPath)) mError = "Cannot connect to destination host";
                else if (u.IsFile) using (FileStream s = File.OpenRead(u.LocalPath)) downloadHandler?.Receive(s);
                else
                {
                    HttpWebRequest req = WebRequest.CreateHttp(u);
                    req.Timeout = timeout > 0 && timeout < int.MaxValue / 1000 ? timeout * 1000 : Timeout.Infinite;
                    using (WebResponse resp = req.GetResponse()) using (Stream s = resp.GetResponseStream()) downloadHandler?.Receive(s);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                HttpWebResponse r = (HttpWebResponse)e.Response;
                mHttpError = true;
                mError = "HTTP/1.1 " + (int)r.StatusCode + " " + r.StatusDescription;
                // Unity hands an error's body to the download handler too (a DownloadHandlerFile writes it)
                using (Stream s = r.GetResponseStream()) downloadHandler?.Receive(s);
            }
            catch (WebException e)
            {
                mError = e.Status == WebExceptionStatus.NameResolutionFailure ? "Cannot resolve destination host"
                    : e.Status == WebExceptionStatus.ConnectFailure ? "Cannot connect to destination host"
                    : e.Status == WebExceptionStatus.Timeout ? "Request timeout" : e.Message;
            }
            catch (Exception e) { mError = e.Message; }
            mDone = true;
        }
    }
}
