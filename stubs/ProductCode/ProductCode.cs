// Stand-in for the product licence decoder ProductCode (not in this tree): it refuses every product id.
using System;
using System.Xml;

namespace TalriVia
{
	public class ProductCode
	{
		public ProductCode(string productId)
		{
			throw new Exception("Product id '" + productId + "' refused: no licence decoder for product ids is installed");
		}

		public XmlNode GetProductSettings()
		{
			throw new InvalidOperationException("No product settings without a licensed product id");
		}
	}
}
