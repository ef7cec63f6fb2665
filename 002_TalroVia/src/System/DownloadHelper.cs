using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace System
{
    public class DownloadHelper
    {
        public static readonly int BufferSize = 4096;
        /// <summary>
        /// Forwards WebClient's whole-number percentages (0 to 100) to the reporter. With a null
        /// reporter the handler still fires but reports nothing. UTF-8 applies only to string
        /// downloads, not to file downloads.
        /// </summary>
        public static WebClient BuilderWebClient(IProgress<int> progessReporter = null)
        {
            var webClient = new WebClient();
            webClient.DownloadProgressChanged += (sender, e) =>
            {
                var percentCompleted = e.ProgressPercentage;
                if (progessReporter != null)
                    progessReporter.Report(percentCompleted);
            };
            webClient.Encoding = Encoding.UTF8;
            return webClient;
        }

        /// <summary>
        /// Any existing file at savefilePath is deleted first, so an earlier download is never
        /// mixed into the new one. The client is disposed on every path, so pass a fresh one per
        /// call. A failed download throws to the caller.
        /// </summary>
        public async static Task DownloadFileTask(WebClient webClient, string savefilePath, string url = "http://galvador.cn/download/app.apk")
        {
            try
            {
                if (File.Exists(savefilePath))
                    File.Delete(savefilePath);
                await webClient.DownloadFileTaskAsync(new Uri(url), savefilePath);
            }
            catch (Exception ex)
            {
                var errMsg = ex.Message;
                throw;
            }
            finally
            {
                webClient.Dispose();
            }
            return;
        }

        /// <summary>
        /// Streams the body in BufferSize chunks and returns the number of bytes read. A missing
        /// Content-Length leaves the total at 0. A failure part way throws to the caller. The
        /// client is disposed on every path.
        /// </summary>
        public async static Task<int> CreateDownloadTask(string urlToDownload, IProgress<DownloadBytesProgress> progessReporter = null)
        {
            int receivedBytes = 0;
            int totalBytes = 0;
            WebClient client = new WebClient();
            try
            {
                using (var stream = await client.OpenReadTaskAsync(urlToDownload))
                {
                    var buffer = new byte[BufferSize];
                    int.TryParse(client.ResponseHeaders[HttpResponseHeader.ContentLength], out totalBytes);

                    while (true)
                    {
                        var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);

                        // A zero-byte read is the only end-of-stream signal.
                        if (bytesRead == 0)
                        {
                            await Task.Yield();
                            break;
                        }

                        receivedBytes += bytesRead;

                        if (progessReporter != null)
                        {
                            // Reported after every read. For example, two full 4096-byte reads of
                            // a 20000-byte body give 8192 of 20000.
                            DownloadBytesProgress args = new DownloadBytesProgress(urlToDownload, receivedBytes, totalBytes);
                            progessReporter.Report(args);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var errMsg = ex.Message;
                throw;
            }
            finally
            {
                client.Dispose();
            }
            return receivedBytes;
        }
    }

    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes)
        {
            Filename = fileName;
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }

        public int TotalBytes { get; private set; }
        public int BytesReceived { get; private set; }

        /// <summary>
        /// This is a fraction from 0 to 1, not a percent. For example, 1024 of 4096 gives 0.25. A
        /// TotalBytes of 0 gives NaN or Infinity.
        /// </summary>
        public float PercentComplete
        {
            get { return (float)BytesReceived / (float)TotalBytes; }
        }

        public string Filename { get; private set; }

        /// <summary>
        /// True only when the counts match exactly, so a wrong Content-Length never reads as
        /// finished.
        /// </summary>
        public bool IsFinished
        {
            get { return BytesReceived == TotalBytes; }
        }
    }
}
