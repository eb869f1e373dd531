/*
 * Delegate that receives a result message string.
 */
using UnityEngine;

namespace SponsorPay
{
	public delegate void BrandEngageResultHandler(string message);
}
