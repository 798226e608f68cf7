using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.Purchasing;

/// <summary>
/// A store product and the diamonds it gives.
/// </summary>
public class IAPProduct
{
	public string productId;
	public int value;
	public ProductType productType;

	public IAPProduct()
	{
	}

	public IAPProduct(string productId, int value) : this(productId, value, ProductType.Consumable)
	{
	}

	public IAPProduct(string productId, int value, ProductType productType)
	{
		this.productId = productId;
		this.value = value;
		this.productType = productType;
	}

	/// <summary>
	/// Reads a JSON array of products.
	/// </summary>
	public static List<IAPProduct> parse(string json)
	{
		return new List<IAPProduct>(JsonReader.Deserialize<IAPProduct[]>(json));
	}
}
