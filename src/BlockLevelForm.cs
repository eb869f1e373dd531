/*
 * Shows a lobby dialog for a blocked level, which the player can unblock for free once enough
 * friends qualify, or else by paying emeralds. InitControls caches the optional child controls.
 * SetData must run before any click: it sets isRequirementDone and diamondsNeed, which
 * UnlockButtonClick reads, and fills a lazily created BlockLevelFrame with the reason text. While
 * the player's current level is 10, Show and the unlock click also step a tutorial through
 * TutorialManager, highlighting either the add-friend button or the unlock button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;
using TMPro;

internal class BlockLevelForm : GuiForm
{
	/// <summary>
	/// Days in the friend requirement. It is formatted into the reason text and, multiplied by
	/// 86400, becomes the 432000-second window passed to GetOnlineFriendsCount.
	/// </summary>
	private const int firendDaysCount = 5;

	UnityEngine.UI.Button cancelButton;
	UnityEngine.UI.Button unlockButton;

	TMPro.TextMeshProUGUI unlockText;
	TMPro.TextMeshProUGUI diamondCountText;

	GuiControl reasonBlockHolder;
	GuiControl unlockDiamond;
	BlockLevelFrame blockLevelFrame;

	FadeSpriteEffect unlockButtonGlow;
	ExRateInfos exRateInfo;
	TutorialManager tutorialManager;

	FadeSpriteEffect rootFadeEffect;
	ScaleControlEffect contentScaleEffect;
	GuiControl ContentPanel;

	/// <summary>
	/// Emerald price read by UnlockButtonClick. SetData sets it to 0 when the friend requirement is
	/// met, otherwise to the board's FriendsPrice.
	/// </summary>
	int diamondsNeed;
	bool isRequirementDone;

	public BlockLevelForm(FormManager formManager, PlayerPersistentData playerData, LocalizationManager localizationManager, ExRateInfos exRateInfo, TutorialManager tutorialManager)
		: base(formManager, null, playerData)
	{
		this.localizationManager = localizationManager;
		this.exRateInfo = exRateInfo;
		this.tutorialManager = tutorialManager;
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.BlockLevelForm; }
	}

	public override string PrefabName
	{
		get { return "BlockLevelForm"; }
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		// If base.Init produced no root, controls are not looked up and every control field stays
		// null.
		if (Root == null || RootControl == null)
		{
			return;
		}

		InitControls();
	}

	/// <summary>
	/// Each child lookup is optional, and a missing child leaves its field null. SetData later uses
	/// unlockText, unlockDiamond and diamondCountText without checks.
	/// </summary>
	public void InitControls()
	{
		GuiControl diamondCountControl = RootControl.Find("diamondCount");
		if (diamondCountControl != null)
		{
			diamondCountText = diamondCountControl.GetComponent<TextMeshProUGUI>();
		}

		GuiControl cancelButtonControl = RootControl.Find("CancelButton");
		if (cancelButtonControl != null)
		{
			cancelButton = cancelButtonControl.GetComponent<Button>();
			cancelButton.onClick.AddListener(OnBackButton);
		}

		GuiControl unlockButtonControl = RootControl.Find("UnlockButton");
		if (unlockButtonControl != null)
		{
			unlockButton = unlockButtonControl.GetComponent<Button>();
			unlockButton.onClick.AddListener(UnlockButtonClick);

			GuiControl unlockTextControl = unlockButtonControl.Find("unlockText");
			if (unlockTextControl != null)
			{
				unlockText = unlockTextControl.GetComponent<TextMeshProUGUI>();
			}

			GuiControl unlockButtonGlowControl = unlockButtonControl.Find("highlightImage");
			if (unlockButtonGlowControl != null)
			{
				unlockButtonGlow = unlockButtonGlowControl.GetComponent<FadeSpriteEffect>();
				// The glow starts hidden; only the diamonds step of the tutorial turns it on,
				// through EnableUnlockButtonGlow.
				unlockButtonGlow.gameObject.SetActive(false);
			}
		}

		unlockDiamond = RootControl.Find("unlockDiamond");
		reasonBlockHolder = RootControl.Find("ReasonBlockHolder");


		rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
		ContentPanel = RootControl.Find("Content");
		if (ContentPanel != null)
		{
			contentScaleEffect = ContentPanel.GetComponent<ScaleControlEffect>();
		}
	}

	void UnlockButtonClick()
	{
		formManager.PlaySound("click");
		// Runs before the unlock, so the level-10 tutorial glow is removed and the state cleared
		// even when the player is sent to the diamond shop.
		UpdateTutorialState();
		// Both flags come from the last SetData call. Example: with a price of 30, a balance of 45
		// spends 30, unblocks and closes the form, while a balance of 20 changes nothing and opens
		// BuyDiamondForm with this form still shown.
		if (isRequirementDone)
		{
			playerData.UnblockLevel();
			formManager.HideForm(Type);
		}
		else
		{
			if (playerData.GetMoneyValue(CurrencyType.EMERALD) >= diamondsNeed)
			{
				playerData.RemoveMoneyByCurrencyType(CurrencyType.EMERALD, diamondsNeed);
				playerData.UnblockLevel();
				formManager.HideForm(Type);
			}
			else
			{
				formManager.ShowForm(FormType.BuyDiamondForm);
			}
		}
	}

	public override void OnBackButton()
	{
		formManager.PlaySound("click");
		formManager.HideForm(Type);
	}

	public void SetData(BoardData boardData)
	{
		// The template gets {0} = required friend count and {1} = 5. Example: FriendsCount 3 with
		// 2 friends counted in the window makes isRequirementDone false, so the button shows the
		// unblock_for text with FriendsPrice and the diamond icon.
		string translateReasonText = localizationManager.Translate("need_some_friends");
		string reasonBlockText = string.Format(translateReasonText, boardData.FriendsCount, firendDaysCount);
		int onlineFriendsCount = playerData.GetOnlineFriendsCount(60 * 60 * 24 * firendDaysCount);
		isRequirementDone = (onlineFriendsCount >= boardData.FriendsCount);
		diamondsNeed = 0;

		if (isRequirementDone)
		{
			unlockText.text = localizationManager.Translate("unblock");
			unlockDiamond.gameObject.SetActive(false);
		}
		else
		{
			diamondsNeed = boardData.FriendsPrice;

			unlockText.text = string.Format(localizationManager.Translate("unblock_for"), diamondsNeed);
			unlockDiamond.gameObject.SetActive(true);
		}

		diamondCountText.text = playerData.GetMoneyValue(CurrencyType.EMERALD).ToString();
		addRequirementFrame(reasonBlockText, isRequirementDone);
	}

	void addRequirementFrame(string requirement, bool isRequirementDone)
	{
		// The frame is created and parented under ReasonBlockHolder once, then reused and refilled
		// on each later SetData call.
		if (blockLevelFrame == null)
		{
			blockLevelFrame = new BlockLevelFrame(formManager);
			blockLevelFrame.SetItemFrame(reasonBlockHolder.transform);
		}

		blockLevelFrame.SetData(requirement, isRequirementDone);
		blockLevelFrame.Enable();
	}

	/// <summary>
	/// Enabling gives the unlock button its own Canvas with overrideSorting and sortingOrder 20, so
	/// it draws above surrounding UI. It also adds a GraphicRaycaster, which a nested Canvas needs
	/// for the button to keep receiving clicks. Disabling only resets the sorting and hides the
	/// glow; the added components stay on the button.
	/// </summary>
	void EnableUnlockButtonGlow(bool enable)
	{

		if (unlockButtonGlow == null || unlockButton == null)
		{
			return;
		}

		if (enable)
		{
			if (!unlockButtonGlow.gameObject.activeSelf)
			{
				unlockButtonGlow.gameObject.SetActive(true);
			}

			unlockButtonGlow.AlphaShow(true, 0.7f,-1);

			Canvas unlockButtonCanvas = unlockButton.GetComponent<Canvas>();

			if (unlockButtonCanvas == null)
			{
				unlockButtonCanvas = unlockButton.gameObject.AddComponent<Canvas>();
				unlockButtonCanvas.overrideSorting = true;
				unlockButtonCanvas.sortingOrder = 20;
			}

			GraphicRaycaster unlockButtonGr = unlockButton.gameObject.GetComponent<GraphicRaycaster>();

			if(unlockButtonGr == null)
			{
				unlockButton.gameObject.AddComponent<GraphicRaycaster>();
			}
		}
		else
		{
			Canvas unlockButtonCanvas = unlockButton.GetComponent<Canvas>();

			if (unlockButtonCanvas != null)
			{
				unlockButtonCanvas.overrideSorting = false;
				unlockButtonCanvas.sortingOrder = 0;
			}

			GraphicRaycaster unlockButtonGr = unlockButton.gameObject.GetComponent<GraphicRaycaster>();
			if (unlockButtonGr != null)
			{
			}

			if (unlockButtonGlow.gameObject.activeSelf)
			{
				unlockButtonGlow.gameObject.SetActive(false);
			}
		}
	}

	public override void ActivateTutorial(TutorialState tutorialState)
	{
		if (playerData == null || tutorialManager == null || formManager == null)
		{
			return;
		}

		// Tutorial steps run only while the current level is 10, and states not listed in the
		// switch have no effect.
		if (playerData.CurrentLevel != 10)
		{
			return;
		}

		switch (tutorialState)
		{
			// Moves the tutorial from waiting for a click to its message step and lets the
			// tutorial form react.
			case TutorialState.BlockedWayWaitClick:
				tutorialManager.SetState(TutorialState.BlockedWayMessage);
				formManager.ActivateTutorialOnForm(FormType.TutorialForm);
				break;

			case TutorialState.UnlockWayWithFriends:
				if (blockLevelFrame != null)
				{
					blockLevelFrame.EnableAddFriendButtonGlow(true);
				}

				break;

			// Moves the highlight from the add-friend button to the unlock button.
			case TutorialState.UnlockWayWithDiamonds:
				if (blockLevelFrame != null)
				{
					blockLevelFrame.EnableAddFriendButtonGlow(false);
				}				
				EnableUnlockButtonGlow(true);
				break;
		}
	}

	void UpdateTutorialState()
	{
		if (playerData == null || tutorialManager == null || formManager == null)
		{
			return;
		}

		// Clicking unlock during the diamonds step at level 10 ends the tutorial: the glow goes
		// off, the state becomes None and the tutorial form is notified.
		bool needChangeState = (tutorialManager.GetCurrentState() == TutorialState.UnlockWayWithDiamonds
								&& playerData.CurrentLevel == 10);

		if (needChangeState)
		{
			EnableUnlockButtonGlow(false);
			tutorialManager.SetState(TutorialState.None);
			formManager.ActivateTutorialOnForm(FormType.TutorialForm);
		}
	}

	public override void PlayShowAnimation()
	{
		if (rootFadeEffect != null)
		{
			rootFadeEffect.AlphaShow(true, 0.3f);
		}

		if (contentScaleEffect != null)
		{
			// Content starts at zero scale so the scale effect grows it in while the root fades in
			// over 0.3.
			ContentPanel.transform.localScale = Vector3.zero;
			contentScaleEffect.PlayFormShowAnimation();
		}
	}

	public override void ResetShowAnimation()
	{
		if (rootFadeEffect != null) 
		{ 
			rootFadeEffect.SetAlpha(1);
		}

		if (contentScaleEffect != null)
		{
			contentScaleEffect.Stop();
			ContentPanel.transform.localScale = Vector3.one;
		}
	}

	public override void Show()
	{
		base.Show();
		// Re-applies the highlight for the current tutorial state each time the form opens.
		if (tutorialManager != null)
		{
			ActivateTutorial(tutorialManager.GetCurrentState());
		}
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Dispose()
	{
		// Listeners are removed so the buttons no longer call into this form after disposal.
		if (cancelButton != null)
		{
			cancelButton.onClick.RemoveAllListeners();
		}
		cancelButton = null;

		if (unlockButton != null)
		{
			unlockButton.onClick.RemoveAllListeners();
		}
		unlockButton = null;

		diamondCountText = null;

		reasonBlockHolder = null;

		base.Dispose();
	}
}
