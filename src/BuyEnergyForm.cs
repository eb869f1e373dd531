/*
 * Shows a lobby dialog for energy with two actions: one button restores energy to its maximum
 * through an in-app purchase, and another spends diamonds to raise the maximum by 5, up to 100.
 * InitControls caches the controls, their original colours and the diamond price. Show then calls
 * SetData, which starts the bird rotation, fills the price labels and calls UpdateData. UpdateData
 * disables and greys each button whose action cannot apply. A reported restore_energy purchase
 * fills energy and refreshes the form.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;


using System;

internal class BuyEnergyForm : GuiForm
{
	private const int ROTATE_ANGLE = 90;
	/// <summary>
	/// Maximum energy gained per extension; it also multiplies the exchange rate to give the
	/// diamond price.
	/// </summary>
	private const int EXTENSION_ENERGY_ADD = 5;

	private const int RestoreEnergyPointId = 1114376;

	readonly Vector3 rotateEffectVector3 = new Vector3(0, 0, 1);

	Button cancelButton;
	GuiControl buyMaxEnergyCountButtonGui;
	Image buyMaxEnergyCountButtonBackground;
	Button buyMaxEnergyCountButton;
	public GuiControl buyEnergyForVoiceButtonGui;
	Button buyEnergyForVoiceButton;
	Image buyEnergyForVoiceButtonBackground;
	TextMeshProUGUI energyCountText;
	TextMeshProUGUI diamondCountText;
	TextMeshProUGUI voicesCountText;

	RotateControlEffect birdEffect;

	readonly ExRateInfos exRateInfos;
	/// <summary>
	/// Diamond price of one extension, set in InitControls as rate * 5; a rate of 10 gives 50.
	/// </summary>
	int diamondCount;

	FadeSpriteEffect rootFadeEffect;
	MoveControlEffect contentMoveEffect;
	GuiControl ContentPanel;

	InAppPurchaseManager inApp;
	/// <summary>
	/// Original colours captured in InitControls and re-applied when a button becomes usable again.
	/// The voice button's background colour is also used for the max-energy button.
	/// </summary>
	Color buttonColor;
	Color voicesCountColor;

	public BuyEnergyForm(FormManager formManager, PlayerPersistentData playerData, InAppPurchaseManager inApp, ExRateInfos exRateInfos) : base(formManager, null, playerData)
	{
		this.inApp = inApp;
		this.exRateInfos = exRateInfos;
		inApp.OnPurchaseSucceededUnverified += inApp_PurchaseSucceeded;
	}

	private void inApp_PurchaseSucceeded(string productId)
	{
		// Other product ids are ignored.
		if (productId == "restore_energy")
		{
			playerData.SetEnergy(playerData.EnergyMax);
			energyCountText.text = string.Format("{0}/{1}", playerData.Energy, playerData.EnergyMax);
			UpdateData();
		}
	}

	public void UpdateData()
	{
		energyCountText.text = string.Format("{0}/{1}", playerData.Energy, playerData.EnergyMax);
		// The restore button is disabled and greyed while energy is full.
		if (playerData.EnergyMax == playerData.Energy)
		{
			buyEnergyForVoiceButton.interactable = false;
			buyEnergyForVoiceButtonGui.SetColor(Color.gray);
		}
		else
		{
			buyEnergyForVoiceButton.interactable = true;
			buyEnergyForVoiceButtonGui.SetColor(Color.white);
			buyEnergyForVoiceButtonBackground.color = buttonColor;
			voicesCountText.color = voicesCountColor;
		}

		// The extension button is disabled once the maximum is exactly 100, the cap that
		// BuyMaxEnergyCountButtonClick enforces.
		if (playerData.EnergyMax == 100)
		{
			buyMaxEnergyCountButton.interactable = false;
			buyMaxEnergyCountButtonGui.SetColor(Color.gray);
		}
		else
		{
			buyMaxEnergyCountButton.interactable = true;
			buyMaxEnergyCountButtonGui.SetColor(Color.white);
			buyMaxEnergyCountButtonBackground.color = buttonColor;
		}
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.BuyEnergyForm; }
	}

	public override string PrefabName
	{
		get { return "BuyEnergyForm"; }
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
		GuiControl energyCountControl = RootControl.Find("energyCountText");
		if (energyCountControl != null)
		{
			energyCountText = energyCountControl.GetComponent<TextMeshProUGUI>();
		}

		GuiControl diamondCountControl = RootControl.Find("diamondCountText");
		if (diamondCountControl != null)
		{
			diamondCountText = diamondCountControl.GetComponent<TextMeshProUGUI>();
		}

		GuiControl voicesCountControl = RootControl.Find("voicesCount");
		if (voicesCountControl != null)
		{
			voicesCountText = voicesCountControl.GetComponent<TextMeshProUGUI>();
			voicesCountColor = voicesCountText.color;
		}

		GuiControl birdControl = RootControl.Find("birdEffect");
		if (birdControl != null)
		{
			birdEffect = birdControl.GetComponent<RotateControlEffect>();
		}

		GuiControl cancelButtonControl = RootControl.Find("CancelButton");
		if (cancelButtonControl != null)
		{
			cancelButton = cancelButtonControl.GetComponent<Button>();
			cancelButton.onClick.AddListener(OnBackButton);
		}

		buyEnergyForVoiceButtonGui = RootControl.Find("BuyEnergyForVoiceButton");
		if (buyEnergyForVoiceButtonGui != null)
		{
			buyEnergyForVoiceButton = buyEnergyForVoiceButtonGui.GetComponent<Button>();
			buyEnergyForVoiceButton.onClick.AddListener(BuyEnergyForVoiceButtonClick);
			buyEnergyForVoiceButtonBackground = buyEnergyForVoiceButtonGui.GetComponent<Image>();
			buttonColor = buyEnergyForVoiceButtonBackground.color;
		}

		buyMaxEnergyCountButtonGui = RootControl.Find("BuyMaxEnergyCountButton");
		if (buyMaxEnergyCountButtonGui != null)
		{
			buyMaxEnergyCountButton = buyMaxEnergyCountButtonGui.GetComponent<Button>();
			buyMaxEnergyCountButton.onClick.AddListener(BuyMaxEnergyCountButtonClick);
			buyMaxEnergyCountButtonBackground = buyMaxEnergyCountButtonGui.GetComponent<Image>();
		}

		diamondCount = exRateInfos.GetExrate(CurrencyType.EMERALD, CurrencyType.ENERGY_EXTENSION).rate * EXTENSION_ENERGY_ADD;

		rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
		ContentPanel = RootControl.Find("Content");
		if (ContentPanel != null)
		{
			contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
		}
	}

	void BuyMaxEnergyCountButtonClick()
	{
		// Example: EnergyMax 95 gives nextEnergyMax 100, so with enough diamonds the price is
		// spent and the maximum becomes 100. At EnergyMax 100 the next value, 105, fails the cap.
		// When the purchase cannot go ahead, only a debug message for the first matching else
		// branch is logged and nothing changes.
		int nextEnergyMax = playerData.EnergyMax + EXTENSION_ENERGY_ADD;
		if (playerData.DiamondCount >= diamondCount
			&& 100 >= nextEnergyMax)
		{
			playerData.RemoveMoneyByCurrencyType(CurrencyType.EMERALD, diamondCount);
			playerData.SetEnergyMax(nextEnergyMax);
			UpdateData();
		}
		else if (nextEnergyMax >= 100)
		{
			Sos.Debug("Слишком много энергии");
		}
		else if (playerData.EnergyRestoreTime() > 0)
		{
			Sos.Debug("Ожидайте, время для покупки еще не настало :(");
		}
		else if (playerData.DiamondCount <= diamondCount)
		{
			Sos.Debug("Нужно больше алмазов");
		}
	}

	void BuyEnergyForVoiceButtonClick()
	{
		// Needs a purchase manager and a server record for the login id. The result comes back
		// through inApp_PurchaseSucceeded, not from this call.
		if (inApp != null && playerData.HasServerRecord)
		{
			inApp.Buy("restore_energy", playerData.LoginId, RestoreEnergyPointId);
		}
		else
		{
			// Without them the player only gets a one-button message.
			formManager.ShowMessageBox(MessageBoxType.OneButtonMessage, "no_server_connection", "yes_text", "no_text", null, null);
		}
	}


	public override void OnBackButton()
	{
		formManager.PlaySound("click");
		formManager.HideForm(Type);
	}

	public void SetData()
	{
		// Stopping first drops any rotation left from an earlier show before Rotate is called with
		// the z axis and 90.
		birdEffect.Stop();
		birdEffect.Rotate(rotateEffectVector3, ROTATE_ANGLE);

		diamondCountText.text = diamondCount.ToString();
		voicesCountText.text = inApp.PayItemEnergy.pointCurrency;
		// The restore button is shown only once purchase data has loaded.
		buyEnergyForVoiceButton.gameObject.SetActive(inApp.InitData);
		UpdateData();
	}

	public override void PlayShowAnimation()
	{
		if (rootFadeEffect != null)
		{
			rootFadeEffect.AlphaShow(true, 0.3f);
		}

		if (contentMoveEffect != null)
		{
			// Content starts 500 units to the left and slides to the origin over 0.3.
			ContentPanel.transform.localPosition = new Vector3(-500, 0, 0);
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
		// SetData runs after base.Show here, so the labels and button states are filled once the
		// form is shown.
		base.Show();

		SetData();
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Dispose()
	{
		// Listeners are removed and references dropped so the disposed form holds no controls.
		if (cancelButton != null)
		{
			cancelButton.onClick.RemoveAllListeners();
		}
		cancelButton = null;

		if (buyEnergyForVoiceButton != null)
		{
			buyEnergyForVoiceButton.onClick.RemoveAllListeners();
		}
		buyEnergyForVoiceButton = null;

		if (buyMaxEnergyCountButton != null)
		{
			buyMaxEnergyCountButton.onClick.RemoveAllListeners();
		}
		buyMaxEnergyCountButton = null;

		buyMaxEnergyCountButtonGui = null;
		buyMaxEnergyCountButtonBackground = null;

		buyEnergyForVoiceButtonGui = null;
		buyEnergyForVoiceButtonBackground = null;

		energyCountText = null;
		diamondCountText = null;
		voicesCountText = null;

		birdEffect = null;

		base.Dispose();
	}

}
