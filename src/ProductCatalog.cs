/*
 * Lists the supported products as a fixed table, each entry holding three looked-up strings and a
 * set of ComboKey values, and returns the subset that passes a shared filter delegate. The filter
 * is taken from FilterCache.Instance.IsInstalled on first use and kept in a static field, so later calls
 * reuse the same delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static partial class ProductCatalog
{
    /// <summary>
    /// StandardKeys and ExtendedKeys are shared by several entries, which hold the same array
    /// instance rather than a copy.
    /// </summary>
    private static readonly ComboKey[] StandardKeys = new ComboKey[]
    {
        ComboKey.Ctrl, ComboKey.Alt, ComboKey.Win, ComboKey.Space
    };

    private static readonly ComboKey[] ExtendedKeys = new ComboKey[]
    {
        ComboKey.Shift, ComboKey.Ctrl, ComboKey.Alt, ComboKey.Win, ComboKey.Space
    };

    /// <summary>
    /// Fourteen entries; the ninth builds its location from the application base directory instead
    /// of a fixed string, and single ComboKey arguments become one-element arrays through the
    /// params constructor.
    /// </summary>
    public static readonly ProductInfo[] Products = new ProductInfo[]
    {
        new ProductInfo(StringResources.Lookup(2038913153), StringResources.Lookup(2038913199), StringResources.Lookup(2038913228), StandardKeys),
        new ProductInfo(StringResources.Lookup(2038913305), StringResources.Lookup(2038913290), StringResources.Lookup(2038913329), ExtendedKeys),
        new ProductInfo(StringResources.Lookup(2038913397), StringResources.Lookup(2038913379), StringResources.Lookup(2038913425), ExtendedKeys),
        new ProductInfo(StringResources.Lookup(2038913490), StringResources.Lookup(2038913379), StringResources.Lookup(2038913532), ComboKey.Alt),
        new ProductInfo(StringResources.Lookup(2038914606), StringResources.Lookup(2038914595), StringResources.Lookup(2038914632), ComboKey.Shift),
        new ProductInfo(StringResources.Lookup(2038914701), StringResources.Lookup(2038913379), StringResources.Lookup(2038914748), ComboKey.Shift, ComboKey.Tab),
        new ProductInfo(StringResources.Lookup(2038914813), StringResources.Lookup(2038914595), StringResources.Lookup(2038914794), ComboKey.Tab),
        new ProductInfo(StringResources.Lookup(2038914857), StringResources.Lookup(2038914903), StringResources.Lookup(2038914941), ComboKey.Tab),
        new ProductInfo(StringResources.Lookup(2038914964), StringResources.Lookup(2038914107),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResources.Lookup(2038914081)), ComboKey.Tab),
        new ProductInfo(StringResources.Lookup(2038914117), StringResources.Lookup(2038913379), StringResources.Lookup(2038914165), ComboKey.Space),
        new ProductInfo(StringResources.Lookup(2038914182), StringResources.Lookup(2038913199), StringResources.Lookup(2038914233), ComboKey.Space),
        new ProductInfo(StringResources.Lookup(2038914252), StringResources.Lookup(2038913379), StringResources.Lookup(2038914302), ComboKey.Space),
        new ProductInfo(StringResources.Lookup(2038914327), StringResources.Lookup(2038914309), StringResources.Lookup(2038914338), ComboKey.Space),
        new ProductInfo(StringResources.Lookup(2038914415), StringResources.Lookup(2038913379), StringResources.Lookup(2038914437), ComboKey.Space)
    };

    public static List<ProductInfo> GetProducts()
    {
        // The ?? assignment caches the filter on the first call; a new list is returned each time,
        // so callers may change it without affecting Products.
        return Products
            .Where(FilterCache.ProductFilter ?? (FilterCache.ProductFilter = FilterCache.Instance.IsInstalled))
            .ToList();
    }

    [Serializable]
    private sealed partial class FilterCache
    {
        public static Func<ComboKey, bool> KeyFilter;
        public static Func<ProductInfo, bool> ProductFilter;
        public static readonly FilterCache Instance = new FilterCache();

        /// <summary>
        /// A product is listed when its location exists on this machine.
        /// </summary>
        internal bool IsInstalled(ProductInfo product)
        {
            return File.Exists(product.GetPath()) || Directory.Exists(product.GetPath());
        }
    }

    public sealed class ProductInfo
    {
        private readonly string name;
        private readonly string category;
        private readonly string location;
        private readonly ComboKey[] keys;

        /// <summary>
        /// keys is stored as given, without copying, so a shared array passed in stays shared.
        /// </summary>
        public ProductInfo(string name, string category, string location, params ComboKey[] keys)
        {
            this.name = name;
            this.category = category;
            this.location = location;
            this.keys = keys;
        }

        /// <summary>
        /// Name, location and category are exposed; keys are stored but not readable through this
        /// class.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public string GetPath()
        {
            return location;
        }

        public string GetDescription()
        {
            return category;
        }
    }
}
