/*
 * Holds scan products in an ObservableCollection so bound views see additions and removals;
 * ToProducts copies any product sequence into one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// The products of a scan.
    /// </summary>
    public class Products : ObservableCollection<Product>
    {
        public Products() { }
        public Products(IEnumerable<Product> products) : base(products) { }
    }

    public static class ProductsExtensions
    {
        public static Products ToProducts(this IEnumerable<Product> products)
        {
            return new Products(products);
        }
    }
}
