/*
 * Tests the in-app purchase layer through the engine interface against the store simulator, with
 * local HttpListeners serving or refusing content downloads. Sandbox launches the app, activates
 * the sandbox store, adds product lines and waits for the list to load, so each test starts from
 * an Available store. Purchases complete later and are awaited by polling product status or
 * counting IAPEvent calls. SetNextPurchaseAnswer(true) precedes each paid purchase; without it an
 * order buys nothing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Store;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using WinMetroRunnerAppComponent;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class IAPTests
    {
        /// <summary>
        /// Fails as soon as ten seconds pass, because the assertion sits inside the loop.
        /// </summary>
        private static void Until(Func<bool> _done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!_done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Builds one product line as JSON; extra fields must start with a comma, as they go before
        /// the closing brace. Product("x") gives {"id":"x","title":"T x",...,"type":"Durable"}.
        /// </summary>
        private static string Product(string _id, string _content = "")
        {
            return "{\"id\":\"" + _id + "\",\"title\":\"T " + _id + "\",\"description\":\"D\",\"price\":\"$1.99\",\"type\":\"Durable\"" + _content + "}";
        }

        /// <summary>
        /// Launches the app and opens the sandbox store with the given product lines.
        /// </summary>
        private static CPPInterface Sandbox(out Direct3DBackground _engine, params string[] _products)
        {
            _engine = AppHost.Launch();
            var cpp = (CPPInterface)_engine.Interface;
            // The store is off until activated.
            Assert.Equal("Not Enabled", cpp.IAPStoreStatus());
            cpp.IAPActivate(true);
            int calls = _engine.Calls.Length;
            foreach (string product in _products)
            {
                cpp.IAPAddProduct(product);
            }
            // Each added product tells the engine its own index.
            Assert.Equal(Enumerable.Range(0, cpp.IAPProductCount()).Select(i => "IAPEvent(" + i + ")"), _engine.Calls.Skip(calls));
            cpp.IAPProductListComplete();
            // Loading is set right away; the poll then waits for the load to end.
            Assert.Equal("Loading", cpp.IAPStoreStatus());
            Until(() => cpp.IAPStoreStatus() != "Loading");
            // Only the simulator lists products: the live store would end "Not Available".
            Assert.Equal("Available", cpp.IAPStoreStatus());
            return cpp;
        }

        [Fact]
        public void SandboxPurchaseDownloadsAndUnpacksTheContent()
        {
            string local = ApplicationData.Current.LocalFolder.Path;
            var zip = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed, which is when
            // the zip's closing records are written.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("levels/1.txt").Open()))
            {
                writer.Write("level one");
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // Answers a single request, the download of the pack, with the zip's bytes.
                server.GetContextAsync().ContinueWith(t =>
                {
                    t.Result.Response.OutputStream.Write(zip.ToArray());
                    t.Result.Response.Close();
                });

                Direct3DBackground engine;
                var cpp = Sandbox(out engine,
                    Product("level_pack", ",\"content_url\":\"http://127.0.0.1:" + port + "/pack.zip\",\"local_path\":\"dlc/pack\""),
                    Product("no_content"));

                Assert.Contains("00000000-0000-0000-0000-000000000000", File.ReadAllText(Path.Combine(local, "IAPStoreProxy.xml")));
                Assert.Equal(2, cpp.IAPProductCount());
                Assert.Equal("Available", cpp.IAPProductStatus(0));
                Assert.Equal("Available", cpp.IAPProductStatus(1));
                Assert.False(cpp.IAPProductPurchased(0));

                CurrentAppSimulator.SetNextPurchaseAnswer(true);
                // The product without content is bought first; each purchase needs its own paid
                // answer.
                cpp.IAPAcquire(1);
                Until(() => cpp.IAPProductStatus(1) == "Purchased");
                CurrentAppSimulator.SetNextPurchaseAnswer(true);
                cpp.IAPAcquire(0);
                Until(() => cpp.IAPProductStatus(0) == "Purchased");

                // Unpacking puts each zip entry under the product's local_path, and
                // IAPProductFiles lists the paths relative to the local folder.
                Assert.Equal("level one", File.ReadAllText(Path.Combine(local, "dlc/pack/levels/1.txt")));
                Assert.Equal("{\"files\":[\"dlc/pack/levels/1.txt\"]}", cpp.IAPProductFiles(0));
                Assert.True(cpp.IAPProductDownloaded(0));
                Assert.True(cpp.IAPProductPurchased(0));
                Assert.Equal("Available", cpp.IAPStoreStatus());
                Assert.Contains(engine.Calls, c => c.StartsWith("ExpandCompressedFile(") && c.EndsWith(", \"dlc/pack\")"));
            }
        }

        [Fact]
        public void UnpaidAnswerBuysNothingAndConsumeMakesAPurchaseAvailableAgain()
        {
            Direct3DBackground engine;
            var cpp = Sandbox(out engine, Product("consumable_coins"));

            // Store events seen so far, so the wait below counts only the ones the unpaid order
            // adds.
            int storeEvents = engine.Calls.Count(c => c == "IAPEvent(-1)");
            cpp.IAPAcquire(0);
            // "Processing Order", then the status from before the order.
            Until(() => engine.Calls.Count(c => c == "IAPEvent(-1)") == storeEvents + 2);
            Assert.Equal("Available", cpp.IAPStoreStatus());
            Assert.Equal("Available", cpp.IAPProductStatus(0));
            Assert.False(cpp.IAPProductPurchased(0));

            CurrentAppSimulator.SetNextPurchaseAnswer(true);
            cpp.IAPAcquire(0);
            Until(() => cpp.IAPProductStatus(0) == "Purchased");
            // A product with no content counts as downloaded once it is bought.
            Assert.True(cpp.IAPProductDownloaded(0));
            cpp.IAPConsume(0);

            // Consuming takes effect at once, with no wait, and clears the downloaded flag.
            Assert.Equal("Available", cpp.IAPProductStatus(0));
            Assert.False(cpp.IAPProductDownloaded(0));
        }

        [Fact]
        public void BadJsonIsDroppedAndBadIndexesChangeNothing()
        {
            Direct3DBackground engine;
            // The first line is not valid JSON and is dropped, so the good product takes index 0.
            var cpp = Sandbox(out engine, "{\"id\":\"broken\",\"title\":}", Product("bad_index_pack"));
            int calls = engine.Calls.Length;

            // An index past the end starts no order and makes no engine call.
            cpp.IAPAcquire(5);

            Assert.Equal(1, cpp.IAPProductCount());
            Assert.Contains("\"id\":\"bad_index_pack\"", cpp.IAPProductDetails(0));
            Assert.Equal("", cpp.IAPProductID(5));
            Assert.Equal("Invalid", cpp.IAPProductStatus(5));
            Assert.Equal("Available", cpp.IAPStoreStatus());
            Assert.Equal(calls, engine.Calls.Length);
        }

        [Fact]
        public async System.Threading.Tasks.Task ReattachedDownloadThatFailedMarksTheProductFailed()
        {
            AppHost.Launch();
            // The port is freed again at once, so the download's connection is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/old.zip";
            probe.Stop();
            // The product is built directly, with no store or engine behind it, so only
            // reattaching is exercised.
            var product = new IAPProduct { id = "old_pack", content_url = url, local_path = "dlc/old" };
            // GenerateUniqueName avoids clashing with a file left by an earlier run.
            StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync("old.zip", CreationCollisionOption.GenerateUniqueName);
            // A transfer from an earlier session that fails: nothing listens on the port.
            DownloadOperation download = new BackgroundDownloader().CreateDownload(new Uri(url), file);
            Task transfer = download.StartAsync().AsTask();

            product.ReattachDownload(new[] { download });

            // The product's status is polled for ProductFailed only after the transfer has failed.
            await Assert.ThrowsAnyAsync<Exception>(() => transfer);
            Until(() => product.status == IAPProduct.ProductFailed);
        }

        [Fact]
        public void LiveStoreIsRefusedAndItsLicenceIsATrial()
        {
            var cpp = (CPPInterface)AppHost.Launch().Interface;
            // false selects the live store, which is refused: the products end Unavailable and the
            // licence reads as a trial.
            cpp.IAPActivate(false);
            cpp.IAPAddProduct(Product("live_pack"));
            cpp.IAPProductListComplete();

            Until(() => cpp.IAPStoreStatus() != "Loading");
            Assert.Equal("Not Available", cpp.IAPStoreStatus());
            Assert.Equal("Unavailable", cpp.IAPProductStatus(0));
            Assert.True(cpp.IAPCheckTrialLicense());
        }
    }
}
