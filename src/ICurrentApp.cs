using System;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Storage;

namespace WinMetroRunner
{
    /// <summary>
    /// The store as the app sees it: the live store (CurrentAppWrapper) or the simulator
    /// (CurrentAppSimulatorWrapper, loaded by name for the sandbox).
    /// </summary>
    public interface ICurrentApp
    {
        Guid AppId { get; }
        LicenseInformation LicenseInformation { get; }
        Uri LinkUri { get; }
        IAsyncOperation<string> GetAppReceiptAsync();
        IAsyncOperation<string> GetProductReceiptAsync(string productId);
        IAsyncOperation<ListingInformation> LoadListingInformationAsync();
        IAsyncAction ReloadSimulatorAsync(StorageFile simulatorSettingsFile);
        IAsyncOperation<string> RequestAppPurchaseAsync(bool includeReceipt);
        IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt);
    }
}
