// Stands in for the store/billing side of the Android payments (not the real store): the game asks
// it to buy a product and it answers, on a later frame, whether the purchase was paid. There is no
// store and no payment here, so every purchase is answered unpaid (cancelled). Only a test's own
// call, AnswerPaidForTests, makes it answer paid.
using System.Collections.Generic;
using UnityEngine;

/// <summary>The store's answer to one purchase.</summary>
class PurchaseResult
{
	public string Sku;
	public bool Paid;
	/// <summary>The store's order number of a paid purchase; null when unpaid.</summary>
	public string OrderId;
	/// <summary>ISO code of the currency the store charged in (the config's Currency).</summary>
	public string Currency;
}

class AndroidPayWebRequest : MonoBehaviour
{
	public delegate void PurchaseResultHandler(PurchaseResult result);

	private ILogger logger;
	private AppConfig cfg;
	private bool answerPaid;
	private int orderCount;
	private readonly Queue<KeyValuePair<PurchaseResult, PurchaseResultHandler>> pending = new Queue<KeyValuePair<PurchaseResult, PurchaseResultHandler>>();

	public void Init(ILogger logger, AppConfig cfg)
	{
		this.logger = logger;
		this.cfg = cfg;
	}

	/// <summary>
	/// Asks the store for the product sku; the answer comes through onResult on a later frame.
	/// </summary>
	public void Purchase(string sku, string loginId, int pointId, PurchaseResultHandler onResult)
	{
		var result = new PurchaseResult { Sku = sku, Currency = cfg != null ? cfg.Currency : null };
		send("Store: purchase of " + sku + " (point " + pointId + ") for login " + loginId + " asked");
		pending.Enqueue(new KeyValuePair<PurchaseResult, PurchaseResultHandler>(result, onResult));
	}

	/// <summary>
	/// For tests only: from now on this store answers every purchase paid.
	/// </summary>
	public void AnswerPaidForTests()
	{
		answerPaid = true;
	}

	private void Update()
	{
		while (pending.Count > 0)
		{
			var request = pending.Dequeue();
			var result = request.Key;
			result.Paid = answerPaid;
			if (result.Paid)
			{
				result.OrderId = "standin-order-" + (++orderCount);
				send("Store: purchase of " + result.Sku + " paid, order " + result.OrderId);
			}
			else
			{
				send("Store: purchase of " + result.Sku + " cancelled (no store here)");
			}

			if (request.Value != null)
				request.Value(result);
		}
	}

	private void send(string message)
	{
		if (logger != null)
			logger.Send(message);
		else
			Debug.Log(message);
	}
}
