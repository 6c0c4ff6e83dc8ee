/*
 * Tracks one in-app purchase product and delivers its downloadable content. Store fields are
 * filled through data-contract serialization. Every status change is reported to the D3D
 * background by the product's index. DeliverContent, or ReattachDownload for a transfer already
 * under way, runs a background download into the app's local folder. DownloadComplete then has the
 * background expand the archive into local_path and records the result. Two per-product entries in
 * LocalSettings hold the results: a downloaded flag and the JSON list of expanded files. Their
 * keys are hashed from the product id.
 */
using System;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WinMetroRunner
{
    [DataContract]
    public class IAPProduct
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string title { get; set; }
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public string price { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string content_url { get; set; }
        [DataMember]
        public string local_path { get; set; }
        /// <summary>
        /// New instances start Unavailable; this backing field is written only through the status
        /// setter below, except for this initial value.
        /// </summary>
        private String mStatus = ProductUnavailable;
        public const string ProductUnavailable = "Unavailable";
        public const string ProductAvailable = "Available";
        public const string ProductDownloading = "Downloading";
        public const string ProductPurchased = "Purchased";
        public const string ProductFailed = "Failed";
        public const string ProductConsumable = "Consumable";
        public const string ProductDurable = "Durable";

        /// <summary>
        /// Not a DataMember, so status and index are never serialized and always start fresh on
        /// deserialization.
        /// </summary>
        public String status
        {
            get
            {
                return mStatus;
            }
            // Each assignment fires IAPEvent, even when the new value equals the old one, so
            // repeated sets produce repeated notifications.
            set
            {
                mStatus = value;
                // reflect to js
                MainPage.GetD3DBackground().IAPEvent(this.index);
            }
        }

        public int index { get; set; }

        /// <summary>
        /// Hashes the UTF-8 bytes of the key with SHA-1 and Base64-encodes the 20-byte digest,
        /// giving a 28-character string. The same input always yields the same settings key across
        /// runs.
        /// </summary>
        private string EncodeKey(string _key)
        {
            string strAlgName = HashAlgorithmNames.Sha1;
            HashAlgorithmProvider objAlgProv = HashAlgorithmProvider.OpenAlgorithm(strAlgName);

            CryptographicHash hash = objAlgProv.CreateHash();

            IBuffer buffMsg1 = CryptographicBuffer.ConvertStringToBinary(_key, BinaryStringEncoding.Utf8);
            hash.Append(buffMsg1);
            IBuffer buffHash1 = hash.GetValueAndReset();

            string strHashBase64 = CryptographicBuffer.EncodeToBase64String(buffHash1);
            return strHashBase64;
        }

        private string GetDownloadedKey()
        {
            // The two getters append different fixed suffixes to id, so each product gets two
            // distinct settings keys.
            string name = id + "_RisingWest_Justified" ;
            return EncodeKey(name);
        }

        private string GetFilesDownloadedKey()
        {
            string name = id + "_DeGarmo_Mission";
            return EncodeKey(name);
        }

        public void SetDownloaded(Boolean _value)
        {
            var appData = ApplicationData.Current.LocalSettings;
            // save downloaded key
            String key = GetDownloadedKey();
            // The add-or-overwrite split means the flag can be set repeatedly without Values.Add
            // throwing on a duplicate key.
            if (appData.Values.ContainsKey(key) == false)
            {
                appData.Values.Add(key, _value);
            }
            else
            {
                appData.Values[key] = _value;
            }
        }

        public bool IsDownloaded()
        {
            var appData = ApplicationData.Current.LocalSettings;
            // check downloaded key
            String key = GetDownloadedKey();
            // A missing key reads as not downloaded; the short-circuit avoids casting a missing
            // value.
            return appData.Values.ContainsKey(key) && (bool)appData.Values[key];
        }

        public void SetDownloadedFiles(string _filesJSON)
        {
            // save downloaded files
            var appData = ApplicationData.Current.LocalSettings;
            String key = GetFilesDownloadedKey();
            if (appData.Values.ContainsKey(key) == false)
            {
                appData.Values.Add(key, _filesJSON);
            }
            else
            {
                appData.Values[key] = _filesJSON;
            }
        }

        public string GetDownloadedFiles()
        {
            var appData = ApplicationData.Current.LocalSettings;
            String key = GetFilesDownloadedKey();
            if (appData.Values.ContainsKey(key))
            {
                return (string)appData.Values[key];
            }
            // With nothing stored, callers get a JSON object whose files array is empty rather
            // than null.
            return "{\"files\":[]}";
        }

        public async void DeliverContent()
        {
            // Products with nothing to fetch skip the download and are marked Purchased and
            // downloaded straight away. That covers a missing content_url or local_path, or
            // content already fetched.
            if (this.IsDownloaded() || this.content_url == null || this.local_path == null)
            {
                // purchased but not installed or not content locked
                this.status = ProductPurchased;
                this.SetDownloaded(true);
                return;
            }

            try
            {
                // An invalid content_url makes this constructor throw, which the catch turns into
                // Failed.
                Uri source = new Uri(content_url);

                // Stops a second concurrent download of the same product; only the Downloading
                // status is checked, not the Uri.
                if (CheckPriorActivity(source))
                {
                    return;
                }

                this.status = ProductDownloading;

                StorageFolder localFolder = ApplicationData.Current.LocalFolder;

                string downloadedFileName = System.IO.Path.GetFileName(content_url);
                StorageFile saveFile = await localFolder.CreateFileAsync(downloadedFileName, CreationCollisionOption.GenerateUniqueName);

                BackgroundDownloader downloader = new BackgroundDownloader();
                DownloadOperation download = downloader.CreateDownload(source, saveFile);

                await download.StartAsync();

                // Reached only after StartAsync finishes. Transfers that fail or are cancelled
                // throw instead and land in the catch.
                DownloadComplete(download);

            }
            catch (Exception)
            {
                this.status = ProductFailed;
            }

        }

        public async void ReattachDownload(IReadOnlyList<DownloadOperation> downloads)
        {
            if (downloads == null)
                return;

            DownloadOperation download = null;

            // The first operation whose RequestedUri equals this product's content_url is taken. A
            // content_url that fails to parse is skipped for each operation without stopping the
            // loop.
            foreach (DownloadOperation dl in downloads)
            {
                if (this.content_url != null)
                {
                    try
                    {
                        Uri contentUri = new Uri(this.content_url);
                        if (dl.RequestedUri.Equals(contentUri))
                        {
                            this.status = ProductDownloading;
                            download = dl;
                            break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            if (download != null)
            {
                try
                {
                    await download.AttachAsync();
                    DownloadComplete(download);
                }
                catch (Exception)
                {
                    // As in DeliverContent: a failed or cancelled transfer throws here, and this
                    // async void method must not let it escape.
                    this.status = ProductFailed;
                }
            }

        }

        /// <summary>
        /// The Uri parameter is not consulted.
        /// </summary>
        private bool CheckPriorActivity(Uri _uri)
        {
            if (this.status == ProductDownloading)
                return true;

            return false;
        }

        public void DownloadComplete(DownloadOperation download)
        {
            var response = download.GetResponseInformation();

            // Any final state other than Completed marks the product Failed and stores neither the
            // flag nor the file list.
            if (download.Progress.Status == BackgroundTransferStatus.Completed)
            {
                // It is very important to convert the windows path to unix style in our downloaded content
                // since its used on ios
                StorageFile resultFile = download.ResultFile as StorageFile;
                // Backslashes become forward slashes, so C:\Data\level1.zip is passed on as
                // C:/Data/level1.zip.
                string downloadedFile = resultFile.Path.Replace('\\', '/');
                string localPath = this.local_path.Replace('\\', '/');

                // unzip
                string filesJSON = MainPage.GetD3DBackground().ExpandCompressedFile(downloadedFile, localPath);

                // The file list is stored before the flag and status change, so the list is
                // already saved when listeners see Purchased.
                SetDownloadedFiles(filesJSON);

                SetDownloaded(true);

                this.status = ProductPurchased;

            }
            else
            {
                this.status = ProductFailed;
            }

        }

    }

}
