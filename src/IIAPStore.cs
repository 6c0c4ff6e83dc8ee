using System.Collections.Generic;
using Windows.Storage;

namespace WinMetroRunner
{
    public delegate void IAPOperationComplete(bool success);

    /// <summary>
    /// The store half of in-app purchasing that InappPurchases drives (IAPStore).
    /// </summary>
    interface IIAPStore
    {
        void Load(StorageFile proxyFile, IAPOperationComplete _complete);
        void PurchaseProduct(string _id, IAPOperationComplete _complete);
        void ConsumeProduct(string _id);
        bool ProductPurchased(string _id);
        void SynchroniseProducts(List<IAPProduct> _products);
    }
}
