using System;
using System.Collections.Generic;
using System.Threading;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using Windows.ApplicationModel;


namespace WinMetroRunner
{
    /// <summary>
    /// Store-side half of in-app purchasing: loads listings from the wrapped ICurrentApp, answers
    /// licence queries and re-delivers content for products whose licence is already active.
    /// </summary>
    class IAPStore : IIAPStore
    {
        /// <summary>
        /// Static, so one mutex is shared by every IAPStore instance; the constructor only creates
        /// it the first time.
        /// </summary>
        private static Mutex           m_storeMutex;
        private ListingInformation     m_ListingInfo;
        private IReadOnlyList<DownloadOperation> mActiveDownloads;
        private ICurrentApp            m_CurrentApp;

        public IAPStore(ICurrentApp currentApp)
        {
            if (m_storeMutex == null)
            {
                m_storeMutex = new System.Threading.Mutex();
            }
            
            m_CurrentApp = currentApp;
        }

        /// <summary>
        /// Async void, so callers cannot await it; the result arrives only through _complete, which
        /// is called exactly once, with true or false.
        /// </summary>
        public async void Load(StorageFile proxyFile, IAPOperationComplete _complete)
        {
            if (proxyFile != null)
            {
                try
                {
                    await m_CurrentApp.ReloadSimulatorAsync(proxyFile);
                }
                catch (Exception)
                {
                    //
                    //  this isn't really a fail condition, the product will be handled
                    // as if the app has unauthorised level of service.
                    //
                }
            }
            
            // Runs before the listing load so that SynchroniseProducts has the pending downloads
            // to re-attach; if this fails the field stays null and is passed on as null.
            try
            {
                mActiveDownloads = await BackgroundDownloader.GetCurrentDownloadsAsync();
            }
            catch(Exception)
            {
                //
                // this isn't really a fail condition, live products won't get automatically
                // re-attached to downloads so the user may have to take extra steps to kick
                // off the download.
                //
            }

            // Only this step decides success; simulator reload and download lookup failures above
            // are swallowed and the load still reports true if listings arrive.
            try
            {
                m_ListingInfo = await m_CurrentApp.LoadListingInformationAsync();
                this.DebugDisplayListingInfo();
                _complete(true);
            }
            catch (Exception)
            {
                _complete(false);
                //
                // nothing we can really do here, not sure what would cause this to fail
                //
            }

            return;
        }

        void DebugDisplayListingInfo()
        {
            foreach (KeyValuePair<string, ProductListing> pair in m_ListingInfo.ProductListings)
            {
                ProductListing productListing = pair.Value;
            }
        }

        /// <summary>
        /// Completes with false when listings were never loaded, when the id has no licence entry,
        /// or when the licence is already active, so an owned product is never bought twice.
        /// </summary>
        public async void PurchaseProduct(string _id, IAPOperationComplete _complete)
        {
            bool success = false;

            if (m_ListingInfo != null)
            {
                LicenseInformation l = m_CurrentApp.LicenseInformation;
                ProductLicense iapLicense;

                // we have store information, do nothing if iap already purchased
                if (l.ProductLicenses.TryGetValue(_id, out iapLicense) && !iapLicense.IsActive)
                {
                    try
                    {
                        string receipt = await m_CurrentApp.RequestProductPurchaseAsync(_id, false);
                        // Success here means only that the request returned without throwing;
                        // callers check the licence again before delivering content.
                        success = true;
                    }
                    catch (Exception exception)
                    {
                        //
                        // probably the user cancelled the purchase, we won't need to do anything here
                        //
                    }
                }
            }

            _complete(success);
        }

        public void ConsumeProduct(string _id)
        {

        }
        
        /// <summary>
        /// Returns false until listings are loaded; an id must appear both in the listings and in
        /// the licences to count as purchased.
        /// </summary>
        public bool ProductPurchased(string _id)
        {
            bool purchased=false;

            //  we don't have a store so we won't have a license
            if(m_ListingInfo != null)
            {
                // The mutex is not released if a lookup below throws, so a later WaitOne on
                // another thread would block.
                m_storeMutex.WaitOne();
                LicenseInformation l = m_CurrentApp.LicenseInformation;
                ProductListing iapListing;
                m_ListingInfo.ProductListings.TryGetValue(_id, out iapListing);
                ProductLicense iapLicense;

                if (iapListing != null && l.ProductLicenses.TryGetValue(iapListing.ProductId, out iapLicense))
                {
                    purchased = iapLicense.IsActive;
                }
                m_storeMutex.ReleaseMutex();
            }
            
            return(purchased);
        }

        /// <summary>
        /// Marks listed products as available and, for those with an active licence, re-attaches
        /// any pending download and delivers content again, so content survives suspension or a
        /// lost connection.
        /// </summary>
        public async void SynchroniseProducts(List<IAPProduct> _products)
        {
            try
            {
                if (m_ListingInfo == null)
                {
                    // Returns before taking the mutex, so no release is owed on this path.
                    return;
                }

                m_storeMutex.WaitOne();

                LicenseInformation licensePurchaseInfo = m_CurrentApp.LicenseInformation;

                foreach (IAPProduct product in _products)
                {
                    ProductListing iapListing;
                    m_ListingInfo.ProductListings.TryGetValue(product.id, out iapListing);

                    if (iapListing != null)
                    {
                        // Products missing from the store listings keep whatever status they
                        // already had.
                        product.status = InappPurchases.StoreAvailable;

                        ProductLicense iapLicense;
                        if (licensePurchaseInfo.ProductLicenses.TryGetValue(iapListing.ProductId, out iapLicense))
                        {
                            // lost our connection or the application was suspended while a download was in progress?  
                            // re-attach the download operation to our product
                            if (iapLicense.IsActive)
                            {
                                product.ReattachDownload(mActiveDownloads);
                                product.DeliverContent();
                            }
                        }
                    }
                }

                // An exception inside the loop skips this release, and the catch below does not
                // release it either.
                m_storeMutex.ReleaseMutex();
            }
            catch (Exception exception)
            {
                // I don't expect this to happen but wrapping in case we get issues with invalid data
            }
        }
    }
}
