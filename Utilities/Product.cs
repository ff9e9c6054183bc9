/*
 * Holds the fields of a sellable item that InvoiceItem reads for pricing and tax, and supplies two
 * preset activation-key products. Shipping, Handling and TaxRate default to zero, and neither
 * preset sets them.
 */
namespace Utilities
{
    /// <summary>
    /// Product data template
    /// </summary>
    public class Product
    {
        private int _productId;
        private string _name="";
        private string _description="";
        private string _picture="";
        private bool _taxable;
        private decimal _price;
        private decimal _shipping;
        private decimal _handling;
        private decimal _taxRate;

        /// <summary>
        /// Returns the name, so a Product shown in a list control displays as its name.
        /// </summary>
        public override string ToString()
        {
            return this._name;
        }

        public Product()
        { }

        /// <summary>
        /// Preset priced at 9.95 and not taxable.
        /// </summary>
        static public Product ZenroLiaProduct()
        {
            Product a = new Product();
            // The id is the hash code of a fixed string, not a stored number, so equal strings
            // give equal ids within a process.
            a.ProductId ="ZENROLIA".GetHashCode();
            a.Name = "ZenroLia Activation Key";
            a.Price = 9.95m;
            a.Taxable = false;
            a.Description = "ZENROLIA Activation Key Plus Updates & Support";
            return a;
        }

        /// <summary>
        /// Same as ZenroLiaProduct except for the name, the description and the string hashed into
        /// the id.
        /// </summary>
        static public Product EZGinaProduct()
        {
            Product a = new Product();
            a.ProductId = "EZGINA".GetHashCode();
            a.Name = "EZGINA Activation Key";
            a.Price = 9.95m;
            a.Taxable = false;
            a.Description = "EZGINA Activation Key Plus Updates & Support";
            return a;
        }

        public int ProductId
        {
            get { return this._productId; }
            set { this._productId = value; }
        }

        public bool Taxable
        {
            get { return this._taxable; }
            set { this._taxable = value; }
        }

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public string Picture
        {
            get { return this._picture; }
            set { this._picture = value; }
        }

        public decimal Price
        {
            get { return this._price; }
            set { this._price = value; }
        }

        public decimal Shipping
        {
            get { return this._shipping; }
            set { this._shipping = value; }
        }

        public decimal Handling
        {
            get { return this._handling; }
            set { this._handling = value; }
        }

        /// <summary>
        /// A percentage, which InvoiceItem.Taxes divides by 100.
        /// </summary>
        public decimal TaxRate
        {
            get { return this._taxRate; }
            set { this._taxRate = value; }
        }

    }
}
