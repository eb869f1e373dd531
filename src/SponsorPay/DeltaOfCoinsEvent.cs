/*
 * Delegate that receives a coin delta as a double and a transaction id.
 */
using UnityEngine;
using System;

namespace SponsorPay
{
	public delegate void DeltaOfCoinsResponseReceivedHandler(double deltaOfCoins, String transactionId);
}
