/*
 * Forwards an instance-based ICurrentApp interface to the static Windows Store CurrentApp API, so
 * callers can work through the interface instead of the static class. Each property and every
 * method except ReloadSimulatorAsync returns the matching CurrentApp member's value or async
 * operation unchanged, with no added state, caching or error handling. This lets the live store
 * object sit behind the same interface as any other ICurrentApp implementation.
 */
using System;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Storage;

namespace WinMetroRunner
{
    class CurrentAppWrapper : ICurrentApp
    {
        public Guid AppId
        {
            get { return CurrentApp.AppId; }
        }

        public LicenseInformation LicenseInformation
        {
            get { return CurrentApp.LicenseInformation; }
        }

        public Uri LinkUri
        {
            get { return CurrentApp.LinkUri; }
        }

        public IAsyncOperation<string> GetAppReceiptAsync()
        {
            return CurrentApp.GetAppReceiptAsync();
        }

        public IAsyncOperation<string> GetProductReceiptAsync(string productId)
        {
            return CurrentApp.GetProductReceiptAsync(productId);
        }

        public IAsyncOperation<ListingInformation> LoadListingInformationAsync()
        {
            return CurrentApp.LoadListingInformationAsync();
        }

        public IAsyncAction ReloadSimulatorAsync(StorageFile simulatorSettingsFile)
        {
            return null;
        }

        public IAsyncOperation<string> RequestAppPurchaseAsync(bool includeReceipt)
        {
            return CurrentApp.RequestAppPurchaseAsync(includeReceipt);
        }

        public IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            return CurrentApp.RequestProductPurchaseAsync(productId, includeReceipt);
        }
    }
}
