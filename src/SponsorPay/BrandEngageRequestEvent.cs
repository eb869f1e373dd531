/*
 * Delegates for a request's error message and for its offers-available flag.
 */
using UnityEngine;

namespace SponsorPay
{
	public delegate void BrandEngageRequestErrorReceivedHandler(string message);
	public delegate void BrandEngageRequestResponseReceivedHandler(bool offersAvailable);
}
