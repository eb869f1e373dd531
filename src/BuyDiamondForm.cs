/*
 * Shows a lobby dialog listing six diamond packs for in-app purchase, along with a discount
 * countdown and the player's diamond balance. Show calls SetData before base.Show. The first
 * SetData builds one DiamondPackFrame per pack, filled from the purchase manager's points list
 * once that data has loaded, or with only an image name otherwise. Later calls re-apply each
 * frame's stored data. Reported purchases and the back button reach listeners through CustomEvent
 * with BuyDiamondEventArgs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Button = UnityEngine.UI.Button;
using TMPro;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

internal class BuyDiamondForm : GuiForm
{
	/// <summary>
	/// Prefix of each pack's image name: pack index i becomes shop_m(i+1), so i = 0 gives shop_m1
	/// and i = 5 gives shop_m6.
	/// </summary>
	private const string PACK_IMAGE_UNIQ = "shop_m";
	private const int MAX_PACK_COUNT = 6;

	UnityEngine.UI.Button cancelButton;
	TMPro.TextMeshProUGUI diamondCount;
    TMPro.TextMeshProUGUI timeText;
	UnityEngine.UI.GridLayoutGroup diamondShopPanel;

	InAppPurchaseManager inApp;
	GameAnalyticsManager gameAnalytics;

	TimerController discountTime;

	/// <summary>
	/// Filled by the first SetData in creation order 5 down to 0, so list index 0 holds pack 5.
	/// </summary>
	readonly List<DiamondPackFrame> diamondPackFramesList = new List<DiamondPackFrame>();

	FadeSpriteEffect rootFadeEffect;
	MoveControlEffect contentMoveEffect;
	GuiControl ContentPanel;

	public BuyDiamondForm(FormManager formManager, PlayerPersistentData playerData, LocalizationManager localizationManager,
		InAppPurchaseManager inApp, GameAnalyticsManager gameAnalytics, ClientTransportManager transport)
		: base(formManager, null, playerData)
	{
		this.localizationManager = localizationManager;
		this.inApp = inApp;

		this.gameAnalytics = gameAnalytics;
		inApp.OnPurchaseSucceededUnverified += inApp_PurchaseSucceeded;
	}

	private void inApp_PurchaseSucceeded(string productId)
	{
		inApp.logger.Send("BuyDiamondForm inApp_PurchaseSucceeded start, inApp.InitData = " + inApp.InitData);
		// The productId is not checked, so any purchase reported by this event raises
		// PurchaseSucceeded.
		if (CustomEvent != null)
		{
			CustomEvent(this, new BuyDiamondEventArgs() { State = BuyDiamondEventArgs.FormState.PurchaseSucceeded });
		}
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.BuyDiamondForm; }
	}

    public override string PrefabName
	{
		get { return "BuyDiamondForm"; }
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		if (Root == null || RootControl == null)
		{
			return;
		}

		InitControls();
	}

	public void InitControls()
	{
		GuiControl diamondCountControl = RootControl.Find("diamondCount");
		if (diamondCountControl != null)
		{
			diamondCount = diamondCountControl.GetComponent<TextMeshProUGUI>();
		}

        GuiControl timeTextControl = RootControl.Find("TimeText");
        if (timeTextControl != null)
        {
            timeText = timeTextControl.GetComponent<TextMeshProUGUI>();

            discountTime = timeTextControl.GetComponent<TimerController>();
            // OnTimerEnd is attached only here, and it detaches itself when the timer ends.
            discountTime.OnTimerEnd += OnTimerEnd;

            timeText.text = string.Empty;
            
        }

        GuiControl cancelButtonControl = RootControl.Find("CancelButton");
		if (cancelButtonControl != null)
		{
			cancelButton = cancelButtonControl.GetComponent<Button>();
			cancelButton.onClick.AddListener(OnBackButton);
		}

		GuiControl diamondShopPanelControl = RootControl.Find("DiamondShopPanel");
		if (diamondShopPanelControl != null)
		{
			diamondShopPanel = diamondShopPanelControl.GetComponent<GridLayoutGroup>();
        }

		rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
		ContentPanel = RootControl.Find("Content");
		if (ContentPanel != null)
		{
			contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
		}
	}

    void OnTimerEnd()
    {
        discountTime.TimerText.text = string.Empty;
        discountTime.OnTimerEnd -= OnTimerEnd;
    }

	public override void OnBackButton()
	{
        // Listeners hear OnBackButton before the form hides.
        if (CustomEvent != null)
        {
            CustomEvent(this, new BuyDiamondEventArgs() { State = BuyDiamondEventArgs.FormState.OnBackButton });
        }

        formManager.PlaySound("click");
		formManager.HideForm(Type);
	}

	public void SetData()
	{
		// A countdown starts only when the purchase manager reports a positive discount time.
		if (inApp.DiscountTimer > 0L)
		{
            discountTime.StartTimer(inApp.DiscountTimer, localizationManager.Translate("discount_end"));
		}

		for (int i = MAX_PACK_COUNT - 1; i >= 0; i--)
		{
			// Count reaches 6 only after a full first build. The first call therefore builds all
			// six frames, and every later call only re-applies each frame's stored Data.
			if (diamondPackFramesList.Count > MAX_PACK_COUNT - 1)
			{
				diamondPackFramesList[i].SetData(diamondPackFramesList[i].Data);
			}
			else
			{
				var diamondPackFrame = new DiamondPackFrame(formManager, localizationManager, inApp,playerData, gameAnalytics);
				diamondPackFrame.SetItemFrame(diamondShopPanel.transform);

				OfferType offerType = OfferType.None;
				// Pack 1 is tagged MostPopular and pack 5 BestPrice; the rest get no offer.
				if (i == 1)
				{
					offerType = OfferType.MostPopular;
				}
				else if (i == 5)
				{
					offerType = OfferType.BestPrice;
				}

				DiamondPackData diamondPackData;
				// With purchase data loaded, pack i takes its amounts, price and ids from
				// pointsList[i], which therefore needs at least six entries. Otherwise the frame
				// gets only its image name.
				if (inApp.InitData)
				{
					PayItem payItem = inApp.PointsData.pointsList[i];
					string sku = string.Empty;
					sku = inApp.GetDiamondsPackSku(i);

					diamondPackData = new DiamondPackData(payItem.pointSumm, payItem.pointBonus, payItem.pointPrice,
						PACK_IMAGE_UNIQ + (i + 1).ToString(), offerType, sku, payItem.pointId, payItem.pointCurrency, payItem.pointItem);
				}
				else
				{
					diamondPackData = new DiamondPackData(PACK_IMAGE_UNIQ + (i + 1).ToString());
				}

				diamondPackFrame.Data = diamondPackData;
				diamondPackFramesList.Add(diamondPackFrame);

				diamondPackFrame.Enable();
			}
		}

		diamondCount.text = playerData.DiamondCount.ToString();
	}

	public override void PlayShowAnimation()
	{
		if (rootFadeEffect != null)
		{
			rootFadeEffect.AlphaShow(true, 0.3f);
		}

		if (contentMoveEffect != null)
		{
			// Content starts 500 units above its place and slides to the origin over 0.3 while the
			// root fades in.
			ContentPanel.transform.localPosition = new Vector3(0, 500, 0);
			contentMoveEffect.Move(Vector3.zero, 0.3f);
		}
	}

	public override void ResetShowAnimation()
	{
		if (rootFadeEffect != null)
		{
			rootFadeEffect.SetAlpha(1);
		}

		if (contentMoveEffect != null)
		{
			contentMoveEffect.Stop();
			ContentPanel.transform.localPosition = Vector3.zero;
		}
	}

	public override void Show()
	{
		// SetData runs before base.Show so the frames and balance are ready when the form appears.
		SetData();

		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Dispose()
	{
		if (cancelButton != null)
		{
			cancelButton.onClick.RemoveAllListeners();
		}
		cancelButton = null;

        if (discountTime != null)
        {
            discountTime.OnTimerEnd -= OnTimerEnd;
            discountTime = null;
        }

		diamondCount = null;

		diamondShopPanel = null;

		base.Dispose();
	}

	// Event arguments for the CustomEvent.
	public class BuyDiamondEventArgs : EventArgs
	{
		public enum FormState
		{
			OnBackButton,
			PurchaseSucceeded
		}

		public BuyDiamondEventArgs()
		{
		}

		/// <summary>
		/// Tells handlers whether the event came from the back button or from a reported purchase.
		/// </summary>
		public FormState State { get; set; }
	}
}
