/*
 * Enumerates the two ad formats this package distinguishes: banner and interstitial.
 */
using UnityEngine;

namespace MPGamePackage
{
	public enum MpAdType
	{
		banner,
		interstitial
	}
}
