// Stand-in of UnityEngine.Networking: UnityWebRequest, UnityWebRequestAsyncOperation and DownloadHandler.
// It keeps what is set on a request and sends nothing: every request ends at once in a connection error.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] received;
        public string text => received == null ? null : Encoding.UTF8.GetString(received);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        bool sent;
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };

        // the player has no network: the request fails as a connection error, with no response
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new System.InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            sent = true;
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
            isDone = true;
            var op = new UnityWebRequestAsyncOperation();
            op.Complete();
            return op;
        }
    }
}
