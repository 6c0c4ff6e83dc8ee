/*
 * Adapts the static CurrentAppSimulator to the ICurrentApp interface, so the app can hold the
 * simulated store as an object and swap it for the live one. Every member is a one-line
 * pass-through with no state, checks or conversion of its own. Arguments, results and exceptions
 * are therefore exactly those of CurrentAppSimulator.
 */
using System;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Storage;

namespace WinMetroRunner
{
    /// <summary>
    /// Each member forwards straight to the static CurrentAppSimulator class, so calls through
    /// this ICurrentApp reach the simulated store that the proxy file describes. InappPurchases
    /// loads it by name for the sandbox.
    /// </summary>
    public class CurrentAppSimulatorWrapper : ICurrentApp
    {
        public Guid AppId
        {
            get { return CurrentAppSimulator.AppId; }
        }

        public LicenseInformation LicenseInformation
        {
            get { return CurrentAppSimulator.LicenseInformation; }
        }

        public Uri LinkUri
        {
            get { return CurrentAppSimulator.LinkUri; }
        }

        public IAsyncOperation<string> GetAppReceiptAsync()
        {
            return CurrentAppSimulator.GetAppReceiptAsync();
        }

        public IAsyncOperation<string> GetProductReceiptAsync(string productId)
        {
            return CurrentAppSimulator.GetProductReceiptAsync(productId);
        }

        public IAsyncOperation<ListingInformation> LoadListingInformationAsync()
        {
            return CurrentAppSimulator.LoadListingInformationAsync();
        }

        /// <summary>
        /// The simulator rereads its license and listing data from the given settings file, so the
        /// returned action has to complete before the other members show that data.
        /// </summary>
        public IAsyncAction ReloadSimulatorAsync(StorageFile simulatorSettingsFile)
        {
            return CurrentAppSimulator.ReloadSimulatorAsync(simulatorSettingsFile);
        }

        public IAsyncOperation<string> RequestAppPurchaseAsync(bool includeReceipt)
        {
            return CurrentAppSimulator.RequestAppPurchaseAsync(includeReceipt);
        }

        public IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            return CurrentAppSimulator.RequestProductPurchaseAsync(productId, includeReceipt);
        }
    }
}
