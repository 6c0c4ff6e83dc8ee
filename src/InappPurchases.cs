using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Net.Http;
using Windows.ApplicationModel;
using System.Threading.Tasks;
using System.Reflection;

namespace WinMetroRunner
{
    //
    //  PUBLIC INTERFACE
    //
    public class InappPurchases
    {


        //  
        //  GENERIC IAP PURCHASE STATUS
        //
        public const string     StoreUninialised    = "Not Enabled";
        public const string     StoreUnavailable    = "Not Available";
        public const string     StoreLoading        = "Loading";
        public const string     StoreAvailable      = "Available";
        public const string     StoreProcessingOrder= "Processing Order";

        /// <summary>
        /// Status strings are passed to the game as they stand, so changing their text changes what
        /// the game sees.
        /// </summary>
        private string m_storeStatus = StoreUninialised;
        public string StoreStatus
        {
            get { return m_storeStatus; }
            private set
            {
                m_storeStatus = value;
                // Every assignment, including one that sets the same value again, raises
                // IAPEvent(-1) to tell the game that store status changed rather than a particular
                // product.
                MainPage.GetD3DBackground().IAPEvent(-1);
            }
        }

        private List<IAPProduct> m_productData = new List<IAPProduct>();
        public List<IAPProduct> Products
        {
            get { return(m_productData); }
            private set { m_productData = value; }
        }

        private IIAPStore    Store { get; set; }
        private bool         Sandbox { get; set; }

        private ICurrentApp m_CurrentApp;

        /// <summary>
        /// With _sandbox set, tries to load the simulator wrapper by name; if that assembly or type
        /// is absent, Sandbox is cleared and the live store wrapper is used.
        /// </summary>
        public InappPurchases(bool _sandbox)
        {
            this.Sandbox = _sandbox;
        
            if(Sandbox == true)
            {
                //  load the wrapper via reflection for non-mandatory Simulated IAP
                //  we need to step outside of the interface as constructor is unique to wrapper classes
                AssemblyName assemblyName = new AssemblyName();
                assemblyName.Name = "CurrentAppSimulatorLib";
                try
                {
                    Assembly assembly = Assembly.Load(assemblyName);
                    Type type = assembly.GetType("WinMetroRunner.CurrentAppSimulatorWrapper");
                    Object classInstance = Activator.CreateInstance(type);
                    // A failure anywhere in this block, including the cast, drops through to the
                    // live wrapper below.
                    m_CurrentApp = (ICurrentApp)classInstance;
                }
                catch (Exception)
                {
                    //
                    // the simulator won't have been included in the package so we'll use the live IAP instead
                    //
                    Sandbox = false;
                }
            }
                    
            // Covers both the non-sandbox path and a failed simulator load, so m_CurrentApp is
            // never null after construction.
            if(m_CurrentApp == null)
            {
                m_CurrentApp = new CurrentAppWrapper();
            }
        }

        //
        //          Product prepare - given product string, add to product array for use in product availability check
        //

        public void AddProductJSON(string _productJSON)
        {
            // Malformed JSON is dropped silently; the product is simply not added and no index is
            // used up.
            IAPProduct newProduct = null;

            try
            {
                var serialiser = new DataContractJsonSerializer(typeof(IAPProduct));
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(_productJSON));
                newProduct = (IAPProduct)serialiser.ReadObject(ms);
            }
            catch (Exception)
            {
                //
                //  don't need to specialise on the error
                //
            }

            if (newProduct != null)
            {
                // Index is the list position at add time, so products must be added in the order
                // the game refers to them, e.g. a third product gets index 2.
                newProduct.index = Products.Count;
                newProduct.status = IAPProduct.ProductUnavailable;
                Products.Add(newProduct);
            }
        }

        //
        //          Store I/O - return start of store process or meta-data of product given array index 
        //

        /*
            building the proxy document is tricky, the visual studio hpc simulator looks like it covers
            a really large range of products and trial scenarios of which our use of three products with 
            two scenarios is just a very small part.  copied the generic IAP example and followed it through

            but what gets tricky is the three tables in the data

            1) the main app information for a clean start
                (mostly irelevant and could be stripped back but driving the fan name and costs)
            2) each product for the clean start
                now we're back to important stuff (product ids and names and prices need to appear here)
            3) product licenses and trial information
                full number of products are listed here but only the free product is active by default
            
            even this only covers the current scenario of three  sample products.  windows phone simulation
            has far more complex test cases:

            * new product added which would be represented by a new product id block (bad)
            * product removed from existing list which would be represented by removing product block (bad)
            * product recategorised (product2 becomes a consumable) would mean an entire folder of scenario layout (scary)

            we have to protect against problems here, if the simulator doesn't work properly we need to fall back on the 
            live component and live product info.
        */


        private async Task<StorageFile> CreateStoreProxyFile()
        {
            // The proxy is rebuilt from m_productData on each sandbox load, so products must be
            // added before LoadStore is called.
            StorageFolder storeFolder = ApplicationData.Current.LocalFolder;

            // Create sample file;
            string proxy =
            "<?xml version=\"1.0\" encoding=\"utf-16\" ?>\r\n" +
            "<CurrentApp>\r\n" +
            " <ListingInformation>\r\n" +
            "   <App>\r\n" +
            "     <AppId>00000000-0000-0000-0000-000000000000</AppId>\r\n" +
            "     <LinkUri></LinkUri>\r\n" +
            "     <CurrentMarket>en-us</CurrentMarket>\r\n" +
            "     <AgeRating>3</AgeRating>\r\n" +
            "     <MarketData xml:lang=\"en-us\">\r\n" +
            "       <Name>In-app purchases</Name>\r\n" +
            "       <Description>AppDescription</Description>\r\n" +
            "       <Price>0.99</Price>\r\n" +
            "       <CurrencySymbol>$</CurrencySymbol>\r\n" +
            "       <CurrencyCode>USD</CurrencyCode>\r\n" +
            "     </MarketData>\r\n" +
            "   </App>\r\n";

            foreach(IAPProduct product in m_productData)
            {
                string productId = product.id;
                // The simulator wants a bare number, so "$1.99" becomes "1.99"; the currency
                // symbol is written separately.
                string productPrice = product.price.Replace("$", "");
                string productName = product.title;

                string formatString = "<Product ProductId=\"PRODUCT_ID\">\r\n" +
                                    "<MarketData xml:lang=\"en-us\">\r\n" +
                                    " <Name>PRODUCT_NAME</Name>\r\n" +
                                    " <Price>PRODUCT_PRICE</Price>\r\n" +
                                    " <CurrencySymbol>$</CurrencySymbol>\r\n" +
                                    " <CurrencyCode>USD</CurrencyCode>\r\n" +
                                    "</MarketData>\r\n" +
                                    "</Product>\r\n";

                // Values go into the XML unescaped, so an id or title holding characters such as <
                // or & would produce a malformed proxy.
                formatString = formatString.Replace("PRODUCT_ID", productId);
                formatString = formatString.Replace("PRODUCT_NAME", productName);
                formatString = formatString.Replace("PRODUCT_PRICE", productPrice);

                proxy += formatString;
            }

            proxy +=    "</ListingInformation>\r\n" +
                        "<LicenseInformation>\r\n" +
                        "    <App>\r\n" +
                        "      <IsActive>true</IsActive>\r\n" +
                        "      <IsTrial>false</IsTrial>\r\n" +
                        "   </App>\r\n";

            // Every product is listed as not owned, so each simulated run begins with nothing
            // bought.
            foreach (IAPProduct product in m_productData)
            {
                string productId = product.id;

                string formatString =   "<Product ProductId=\"PRODUCT_ID\">\r\n" +
                                        " <IsActive>false</IsActive>\r\n" +
                                        "</Product>\r\n";

                formatString = formatString.Replace("PRODUCT_ID", productId);

                proxy += formatString;
            }

            proxy +=    "  </LicenseInformation>\r\n" +
                        "</CurrentApp>\r\n";

            StorageFile proxyFile = await storeFolder.CreateFileAsync("IAPStoreProxy.xml", CreationCollisionOption.ReplaceExisting);
            // Written as UTF-16 big endian to go with the utf-16 declaration in the XML header.
            await FileIO.WriteTextAsync(proxyFile, proxy, Windows.Storage.Streams.UnicodeEncoding.Utf16BE);
            return proxyFile;
        }

        /// <summary>
        /// Runs only once; a second call after Store is set does nothing, even if the earlier load
        /// failed.
        /// </summary>
        public async void LoadStore()
        {
            //
            // this is for both real store and for simulated store option.  we start off by
            // creating a data proxy document for input to the simulator case.  if the simulator
            // fails, we fall back on default practice.
            //

            // Create the new proxy data
            if(Store == null)
            {
                // Set before the load begins so the game sees Loading until OnStoreLoaded replaces
                // it.
                StoreStatus = InappPurchases.StoreLoading;
                Store = new IAPStore(m_CurrentApp);
                StorageFile proxyFile = null;

                if (Sandbox == true)
                {
                    proxyFile = await CreateStoreProxyFile();
                }

                Store.Load(proxyFile, OnStoreLoaded);
            }
        }

        /*
        *
        *  PRODUCT MONITOR CONTROLS :
        *  
        *  Product Acquire - initiate product purchase via system IAP
        *  Product Consume - remove product purchase so user can try again
        *  Product Purchased - product platinum state (for all/lifetime products this is true or false)
        *  Product Downloaded - product gold state, color scheme has been installed
        *  Product Details - get string encoded description of product
        *  Product Files - returns base index for content
        */

        public void ProductAcquire(int _listIndex)
        {
            string lastStatus = StoreStatus;

            if (_listIndex >= 0 && _listIndex < Products.Count)
            {   
                StoreStatus = StoreProcessingOrder;
                IAPProduct product = Products[_listIndex];
                // Store is used without a null check, so this needs LoadStore to have run first.
                Store.PurchaseProduct(product.id, (success) =>
                {
                    // The licence is checked again instead of trusting success, so content is
                    // delivered only for a licence that is actually active.
                    if (Store.ProductPurchased(product.id))
                    {
                        product.DeliverContent();                
                    }
                    // Puts back the status captured before the order, not necessarily Available.
                    StoreStatus = lastStatus;
                });
            }
        }

        /// <summary>
        /// ConsumeProduct on the store does nothing, so only the local status and downloaded flag
        /// are reset here, for repeated test cycles.
        /// </summary>
        public void ProductConsume(int _listIndex)
        {
            if(_listIndex >= 0 && _listIndex < Products.Count)
            {
                Store.ConsumeProduct(Products[_listIndex].id);

                //  because we're going to re-produce a test cycle, we need to reset this to available
                Products[_listIndex].status = StoreAvailable;
                Products[_listIndex].SetDownloaded(false);
            }
        }

        public bool ProductPurchased(int _listIndex)
        {
            return(_listIndex >= 0 && _listIndex < Products.Count && Store.ProductPurchased(Products[_listIndex].id));
        }

        public bool ProductDownloaded(int _listIndex)
        {
            return(_listIndex >= 0 && _listIndex < Products.Count && Products[_listIndex].IsDownloaded());
        }

        //  a serialised data return wishes we had dictionary support, switching to C++/CX for crossover data
        public string ProductDetails(int _listIndex)
        {
            if (_listIndex >= 0 && _listIndex < Products.Count)
            {
                var serialiser = new DataContractJsonSerializer(typeof(IAPProduct));
                MemoryStream ms = new MemoryStream();
                serialiser.WriteObject(ms, Products[_listIndex]);
                byte[] buffer = ms.ToArray();
                return (System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length));
            } 

            return(String.Empty);
        }

        public string ProductFiles(int _listIndex)
        {
            if (_listIndex >= 0 && _listIndex < Products.Count)
            {
                return Products[_listIndex].GetDownloadedFiles();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the licence straight from the wrapper, so it works before the store has loaded.
        /// </summary>
        public bool IsAppTrialLicense()
        {
            LicenseInformation l = m_CurrentApp.LicenseInformation;
            return(l.IsTrial);
        }

        private void OnStoreLoaded(bool success)
        {
            if (success)
            {
                // Called before status becomes Available, so re-attachment and content delivery
                // start first; SynchroniseProducts is async void and may finish later.
                Store.SynchroniseProducts(Products);
                StoreStatus = StoreAvailable;
            }
            else
            {
                StoreStatus = StoreUnavailable;
            }
        }
    }
}
