// Stand-in for the Windows Runtime's background downloader (Windows.Networking.BackgroundTransfer),
// not available off Windows: a real HTTP download into the file with HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.Networking.BackgroundTransfer
{
    public enum BackgroundTransferStatus { Idle, Running, PausedByApplication, PausedCostedNetwork, PausedNoNetwork, Completed, Canceled, Error }

    public struct BackgroundDownloadProgress
    {
        public BackgroundTransferStatus Status;
    }

    public sealed class ResponseInformation
    {
        internal ResponseInformation(uint _statusCode)
        {
            StatusCode = _statusCode;
        }

        public uint StatusCode { get; }
    }

    public sealed class DownloadOperation
    {
        /// <summary>
        /// Downloads run in this process on one shared HttpClient and end with it, whereas Windows
        /// keeps background downloads going while the app is suspended.
        /// </summary>
        private static readonly HttpClient ms_client = new HttpClient();
        private Task<DownloadOperation> m_transfer;
        private ResponseInformation m_response;

        internal DownloadOperation(Uri _uri, IStorageFile _resultFile)
        {
            RequestedUri = _uri;
            ResultFile = _resultFile;
        }

        public Uri RequestedUri { get; }
        public IStorageFile ResultFile { get; }
        public BackgroundDownloadProgress Progress { get; private set; }

        public ResponseInformation GetResponseInformation()
        {
            return m_response;
        }

        public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> StartAsync()
        {
            lock (BackgroundDownloader.ms_current)
            {
                BackgroundDownloader.ms_current.Add(this);
            }
            m_transfer = Transfer();
            return AttachAsync();
        }

        public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> AttachAsync()
        {
            // No progress is ever reported here, whereas Windows reports it as data arrives.
            return AsyncInfo.Run<DownloadOperation, DownloadOperation>((token, progress) => m_transfer);
        }

        private async Task<DownloadOperation> Transfer()
        {
            Progress = new BackgroundDownloadProgress { Status = BackgroundTransferStatus.Running };
            try
            {
                using (HttpResponseMessage response = await ms_client.GetAsync(RequestedUri))
                {
                    m_response = new ResponseInformation((uint)response.StatusCode);
                    response.EnsureSuccessStatusCode();
                    byte[] content = await response.Content.ReadAsByteArrayAsync();
                    await File.WriteAllBytesAsync(ResultFile.Path, content);
                    Progress = new BackgroundDownloadProgress { Status = BackgroundTransferStatus.Completed };
                }
                return this;
            }
            catch (Exception)
            {
                Progress = new BackgroundDownloadProgress { Status = BackgroundTransferStatus.Error };
                throw;
            }
            finally
            {
                lock (BackgroundDownloader.ms_current)
                {
                    BackgroundDownloader.ms_current.Remove(this);
                }
            }
        }
    }

    public sealed class BackgroundDownloader
    {
        internal static readonly List<DownloadOperation> ms_current = new List<DownloadOperation>();

        public DownloadOperation CreateDownload(Uri _uri, IStorageFile _resultFile)
        {
            return new DownloadOperation(_uri, _resultFile);
        }

        /// <summary>
        /// The transfers of this app that are still running.
        /// </summary>
        public static IAsyncOperation<IReadOnlyList<DownloadOperation>> GetCurrentDownloadsAsync()
        {
            lock (ms_current)
            {
                // Only downloads started by this process are listed, whereas Windows also lists
                // those started in earlier runs of the app.
                IReadOnlyList<DownloadOperation> current = ms_current.ToArray();
                return AsyncInfo.Run(token => Task.FromResult(current));
            }
        }
    }
}
