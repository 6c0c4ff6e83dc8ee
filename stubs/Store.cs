// Stand-in for the Windows Store API (Windows.ApplicationModel.Store), not available off Windows.
// CurrentApp is the live store, where this app is not listed: its licence is an active trial,
// and listing and purchase requests fail. CurrentAppSimulator reads the proxy XML file that the
// app writes and answers purchases unpaid unless a test sets the next answer to paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel.Store
{
    /// <summary>
    /// Imitates the store licensing classes. CurrentApp always answers as an unlisted app whose
    /// licence is a fixed active trial. CurrentAppSimulator keeps its app ID, link, listing and
    /// licence in static fields: ReloadSimulatorAsync replaces them from the proxy file, and
    /// purchase requests change the licence. A purchase changes that licence only when
    /// SetNextPurchaseAnswer(true) came just before it, because each request consumes the answer.
    /// </summary>
    public sealed class ProductLicense
    {
        internal ProductLicense(string _productId, bool _isActive)
        {
            ProductId = _productId;
            IsActive = _isActive;
        }

        public string ProductId { get; }
        public bool IsActive { get; internal set; }
    }

    public sealed class LicenseInformation
    {
        internal LicenseInformation(bool _isActive, bool _isTrial, IEnumerable<ProductLicense> _productLicenses)
        {
            IsActive = _isActive;
            IsTrial = _isTrial;
            ProductLicenses = _productLicenses.ToDictionary(l => l.ProductId);
        }

        public bool IsActive { get; }
        public bool IsTrial { get; internal set; }
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses { get; }
    }

    public sealed class ProductListing
    {
        internal ProductListing(string _productId)
        {
            ProductId = _productId;
        }

        public string ProductId { get; }
    }

    public sealed class ListingInformation
    {
        internal ListingInformation(IEnumerable<ProductListing> _productListings)
        {
            ProductListings = _productListings.ToDictionary(l => l.ProductId);
        }

        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; }
    }

    public static class CurrentApp
    {
        private static readonly LicenseInformation ms_license = new LicenseInformation(true, true, new ProductLicense[0]);

        public static Guid AppId
        {
            // This is always the empty Guid here, whereas the real CurrentApp gives the app's own
            // ID.
            get { return Guid.Empty; }
        }

        public static LicenseInformation LicenseInformation
        {
            get { return ms_license; }
        }

        public static Uri LinkUri
        {
            // This is always null here, whereas the real property gives the link to the app's
            // Store page.
            get { return null; }
        }

        public static IAsyncOperation<string> GetAppReceiptAsync()
        {
            return Unlisted<string>();
        }

        public static IAsyncOperation<string> GetProductReceiptAsync(string _productId)
        {
            return Unlisted<string>();
        }

        public static IAsyncOperation<ListingInformation> LoadListingInformationAsync()
        {
            return Unlisted<ListingInformation>();
        }

        public static IAsyncOperation<string> RequestAppPurchaseAsync(bool _includeReceipt)
        {
            return Unlisted<string>();
        }

        public static IAsyncOperation<string> RequestProductPurchaseAsync(string _productId, bool _includeReceipt)
        {
            return Unlisted<string>();
        }

        private static IAsyncOperation<T> Unlisted<T>()
        {
            return AsyncInfo.Run(token => Task.FromException<T>(new InvalidOperationException("This app is not listed in the Windows Store.")));
        }
    }

    public static class CurrentAppSimulator
    {
        private static Guid ms_appId;
        private static Uri ms_linkUri;
        private static ListingInformation ms_listing = new ListingInformation(new ProductListing[0]);
        private static LicenseInformation ms_license = new LicenseInformation(false, false, new ProductLicense[0]);
        private static bool ms_nextPurchasePaid;

        public static Guid AppId
        {
            get { return ms_appId; }
        }

        public static LicenseInformation LicenseInformation
        {
            get { return ms_license; }
        }

        public static Uri LinkUri
        {
            get { return ms_linkUri; }
        }

        /// <summary>
        /// The answer to the next purchase request: paid activates the licence, unpaid (the
        /// default) leaves it as it is.
        /// </summary>
        public static void SetNextPurchaseAnswer(bool _paid)
        {
            // The real simulator has no such setter; instead it shows a dialog on each purchase
            // request, in which the tester picks the result.
            ms_nextPurchasePaid = _paid;
        }

        public static IAsyncAction ReloadSimulatorAsync(StorageFile _simulatorSettingsFile)
        {
            return AsyncInfo.Run(async token =>
            {
                XElement root;
                using (Stream stream = File.OpenRead(_simulatorSettingsFile.Path))
                {
                    root = XDocument.Load(stream).Root;
                }
                // Only the app ID, the link, the product IDs and the active and trial flags are
                // read. Names, prices, expiry dates and the other entries of the real proxy file
                // are ignored.
                XElement listing = root.Element("ListingInformation");
                XElement app = listing.Element("App");
                ms_appId = Guid.Parse((string)app.Element("AppId"));
                string link = (string)app.Element("LinkUri");
                ms_linkUri = String.IsNullOrEmpty(link) ? null : new Uri(link);
                ms_listing = new ListingInformation(listing.Elements("Product").Select(p => new ProductListing((string)p.Attribute("ProductId"))));

                XElement license = root.Element("LicenseInformation");
                ms_license = new LicenseInformation((bool)license.Element("App").Element("IsActive"), (bool)license.Element("App").Element("IsTrial"),
                    license.Elements("Product").Select(p => new ProductLicense((string)p.Attribute("ProductId"), (bool)p.Element("IsActive"))));
                await Task.CompletedTask;
            });
        }

        public static IAsyncOperation<ListingInformation> LoadListingInformationAsync()
        {
            return AsyncInfo.Run(token => Task.FromResult(ms_listing));
        }

        public static IAsyncOperation<string> GetAppReceiptAsync()
        {
            return AsyncInfo.Run(token => Task.FromResult(Receipt(ms_license.ProductLicenses.Values.Where(l => l.IsActive))));
        }

        public static IAsyncOperation<string> GetProductReceiptAsync(string _productId)
        {
            return AsyncInfo.Run(token =>
            {
                ProductLicense license;
                if (!ms_license.ProductLicenses.TryGetValue(_productId, out license) || !license.IsActive)
                {
                    return Task.FromException<string>(new ArgumentException("The product is not purchased.", "_productId"));
                }
                return Task.FromResult(Receipt(new[] { license }));
            });
        }

        public static IAsyncOperation<string> RequestAppPurchaseAsync(bool _includeReceipt)
        {
            return AsyncInfo.Run(token =>
            {
                if (TakePaidAnswer())
                {
                    ms_license.IsTrial = false;
                }
                return Task.FromResult(_includeReceipt ? Receipt(new ProductLicense[0]) : String.Empty);
            });
        }

        public static IAsyncOperation<string> RequestProductPurchaseAsync(string _productId, bool _includeReceipt)
        {
            return AsyncInfo.Run(token =>
            {
                ProductLicense license;
                if (!ms_listing.ProductListings.ContainsKey(_productId) || !ms_license.ProductLicenses.TryGetValue(_productId, out license))
                {
                    return Task.FromException<string>(new ArgumentException("The product is not listed.", "_productId"));
                }
                if (TakePaidAnswer())
                {
                    license.IsActive = true;
                }
                return Task.FromResult(_includeReceipt && license.IsActive ? Receipt(new[] { license }) : String.Empty);
            });
        }

        private static bool TakePaidAnswer()
        {
            bool paid = ms_nextPurchasePaid;
            ms_nextPurchasePaid = false;
            return paid;
        }

        private static string Receipt(IEnumerable<ProductLicense> _licenses)
        {
            // The receipt holds only the app ID and one ProductReceipt per licence with its
            // ProductId, whereas the real store's receipts also carry a receipt date, ids and an
            // XML signature.
            return new XElement("Receipt", new XAttribute("AppId", ms_appId),
                _licenses.Select(l => new XElement("ProductReceipt", new XAttribute("ProductId", l.ProductId)))).ToString();
        }
    }
}
