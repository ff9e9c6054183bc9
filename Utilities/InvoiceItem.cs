/*
 * Represents one invoice line that wraps a Product. Its unit price and per-unit tax are multiplied
 * by the quantity, while shipping and handling are passed through per unit.
 */
namespace Utilities
{
	/// <summary>
	/// ZenroLia Invoice line
	/// </summary>
	public class InvoiceItem 
	{
		/// <summary>
		/// Defaults to an empty Product, so the read-only properties also work on an instance built
		/// with no arguments.
		/// </summary>
		public Product _ItemProduct=new Product();
		
		private string _invoiceId = "";
		private int _quantity;
		
		public InvoiceItem()
		{
		}
		
		public InvoiceItem(Product product,string envoiceId,int quantity)
		{
			_ItemProduct = product;
			this.InvoiceId = envoiceId;
			this.Quantity = quantity;
		}

		public string InvoiceId
		{
			get { return _invoiceId; }
			set { _invoiceId = value; }
		}
		
		public int ProductId
		{
			get { return this._ItemProduct.ProductId;}
		}
		
		public string ProductName
		{
			get { return this._ItemProduct.Name;}
		}
		
		public int Quantity
		{
			get { return _quantity; }
			set { _quantity = value; }
		}
		
		public decimal Price 
		{
			// Line total; for example, a unit price of 9.95 times a quantity of 3 gives 29.85.
			get { return _ItemProduct.Price * Quantity;}
		}
		
		public decimal UnitPrice
		{
			get { return _ItemProduct.Price;}
		}

        public decimal ShippingCost
        {
            get { return _ItemProduct.Shipping; }
        }

        public decimal HandlingCost
        {
            get { return _ItemProduct.Handling; }
        }

		public decimal Taxes 
		{
		  get 
			{
			  // TaxRate is a percentage. For example, 9.95 at rate 8 with quantity 2 gives 9.95 ×
			  // 0.08 × 2 = 1.592, and a product that is not taxable gives 0.
			  if(this._ItemProduct.Taxable) 
				{
				  return (this.UnitPrice * (this._ItemProduct.TaxRate/100)) * this.Quantity;
				}
			  else 
				{
				  return (new decimal(0));
				}
			}
		}
			
		public void UpdateQuantity(int quantity)
		{
				this.Quantity = quantity;
		}
		
		/// <summary>
		/// Adds to the current quantity, whereas UpdateQuantity replaces it.
		/// </summary>
		public void AddToQuantity(int quantity)
		{
				this.Quantity += quantity;
		}
	}
}
