using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Holds the payment points the game server answers to "ppoints" (the gem packs, the energy item and
/// the moves item) and buys them in the store. A purchase the store answers paid is reported to
/// analytics and raised as unverified success; an unpaid one raises nothing.
/// </summary>
class InAppPurchaseManager
{
	private const string PPOINTS_COMMAND = "ppoints";
	private const string RESULT_OK = "ok";
	private const string ENERGY_ITEM = "restore_energy";
	private const string MOVES_ITEM = "add_moves";
	private const int DIAMONDS_PACK_COUNT = 6;

	/// <summary>
	/// Raised with the product id (the sku bought) of a paid purchase.
	/// </summary>
	public event Action<string> OnPurchaseSucceededUnverified;

	/// <summary>
	/// Raised with the product id and its payment point, before OnPurchaseSucceededUnverified.
	/// </summary>
	public event Action<string, PayItem> OnPurchaseSucceededUnverifiedExt;

	public ILogger logger;

	private readonly AndroidPayWebRequest payRequest;
	private readonly GameAnalyticsManager gameAnalytics;
	private readonly List<string> diamondsPackSkus = new List<string>();

	public InAppPurchaseManager(AndroidPayWebRequest payRequest, ILogger logger, ClientTransportManager transport, GameAnalyticsManager gameAnalytics)
	{
		this.payRequest = payRequest;
		this.logger = logger;
		this.gameAnalytics = gameAnalytics;

		PayItemEnergy = new PayItem();
		PayItemMoves = new PayItem();

		transport.AddCommandListener(PPOINTS_COMMAND, onPPoints);
	}

	/// <summary>
	/// True once the server has answered a point list holding every gem pack.
	/// </summary>
	public bool InitData { get; private set; }

	public PPoints PointsData { get; private set; }

	public PayItem PayItemEnergy { get; private set; }

	public PayItem PayItemMoves { get; private set; }

	/// <summary>
	/// Seconds left of the current discount offer (0: none), as the point list gives it.
	/// </summary>
	public long DiscountTimer { get; private set; }

	public string DiscountUrlImage { get; private set; }

	public string DiscountTitleTetxt { get; private set; }

	/// <summary>
	/// The store product id of the gem pack at index i (0 is the smallest).
	/// </summary>
	public string GetDiamondsPackSku(int i)
	{
		return diamondsPackSkus[i];
	}

	/// <summary>
	/// The reply value is the PPoints JSON: the gem packs in list order, the energy item and the
	/// moves item (named by their pointItem), and the discount offer (seconds left, image URL, title).
	/// </summary>
	private void onPPoints(Command cmd)
	{
		var points = JsonConvert.DeserializeObject<PPoints>(cmd.Json);
		if (points == null || points.result != RESULT_OK || points.pointsList == null)
		{
			logger.Send("InAppPurchaseManager ppoints error, reply - " + cmd.Json, ErrorLevel.error);
			return;
		}

		diamondsPackSkus.Clear();
		foreach (PayItem item in points.pointsList)
		{
			if (item.pointItem == ENERGY_ITEM)
				PayItemEnergy = item;
			else if (item.pointItem == MOVES_ITEM)
				PayItemMoves = item;
			else
				diamondsPackSkus.Add(item.externPoint);
		}

		DiscountTimer = points.discountTimer;
		DiscountUrlImage = points.discountUrlImage;
		DiscountTitleTetxt = points.discountTitle;
		PointsData = points;
		InitData = diamondsPackSkus.Count >= DIAMONDS_PACK_COUNT;
		logger.Send("InAppPurchaseManager " + PointsData + ", InitData = " + InitData);
	}

	/// <summary>
	/// Buys the point pointId under the product id sku for the server login loginId.
	/// </summary>
	public void Buy(string sku, string loginId, int pointId)
	{
		PayItem payItem = findPayItem(pointId);
		if (payItem == null)
		{
			logger.Send("InAppPurchaseManager Buy, unknown point " + pointId + " for sku " + sku, ErrorLevel.error);
			return;
		}

		logger.Send("InAppPurchaseManager Buy " + sku + ", point " + pointId);
		payRequest.Purchase(sku, loginId, pointId, result => onPurchaseResult(result, payItem));
	}

	private PayItem findPayItem(int pointId)
	{
		if (PointsData == null || PointsData.pointsList == null)
			return null;

		return PointsData.pointsList.Find(p => p.pointId == pointId);
	}

	private void onPurchaseResult(PurchaseResult result, PayItem payItem)
	{
		if (!result.Paid)
		{
			logger.Send("InAppPurchaseManager purchase of " + result.Sku + " not paid");
			return;
		}

		logger.Send("InAppPurchaseManager purchase of " + result.Sku + " paid, order " + result.OrderId);

		if (gameAnalytics != null)
			gameAnalytics.RealPaymentSend(result.OrderId, payItem.pointPrice, payItem.pointItem, result.Currency);

		if (OnPurchaseSucceededUnverifiedExt != null)
			OnPurchaseSucceededUnverifiedExt(result.Sku, payItem);

		if (OnPurchaseSucceededUnverified != null)
			OnPurchaseSucceededUnverified(result.Sku);
	}
}
