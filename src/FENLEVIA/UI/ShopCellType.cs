/*
 * Enumerates four kinds of shop cell: free coins, ad removal and two coin offers.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEVIA.UI
{
	public enum ShopCellType
	{
		FreeCoin,
		AdRemove,
		Coin,
		ManyCoin
	}
}
