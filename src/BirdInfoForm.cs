/*
 * Lobby popup that shows one pet's localized nickname and description. Init binds the child
 * controls by name, but only once the base class has produced a prefab root. SetData fills both
 * texts through LocalizationManager, keyed by the pet type as an int plus its subtype. Both
 * buttons close the form, and the show animation fades the root while sliding the content panel
 * into place.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal class BirdInfoForm : GuiForm
{
	protected LocalizationManager localizationManager;

	private Button cancelButton;
	private Button okButton;
	private TextMeshProUGUI titleText;
	private TextMeshProUGUI descText;

	private FadeSpriteEffect rootFadeEffect;
	private MoveControlEffect contentMoveEffect;
	private GuiControl ContentPanel;

	public BirdInfoForm(FormManager formManager, EntityManager entityManager, PlayerPersistentData playerData, LocalizationManager localizationManager) :
		base(formManager, entityManager, playerData)
	{
		this.localizationManager = localizationManager;
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.BirdInfoForm; }
	}

	public override string PrefabName
	{
		get { return "BirdInfoForm"; }
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		// Base Init can leave Root or RootControl unset, and InitControls calls Find on
		// RootControl, so it must be skipped in that case.
		if (Root == null || RootControl == null)
		{
			return;
		}

		InitControls();
	}

	public void InitControls()
	{
		GuiControl cancelButtonControl = RootControl.Find("CancelButton");
		if (cancelButtonControl != null)
		{
			cancelButton = cancelButtonControl.GetComponent<Button>();
			// Cancel and OK share OnBackButton, so either one plays the click sound and hides this
			// form.
			cancelButton.onClick.AddListener(OnBackButton);
		}

		GuiControl okButtonControl = RootControl.Find("OkButton");
		if (okButtonControl != null)
		{
			okButton = okButtonControl.GetComponent<Button>();
			okButton.onClick.AddListener(OnBackButton);
		}

		GuiControl titleTextControl = RootControl.Find("titleText");
		if (titleTextControl != null)
		{
			titleText = titleTextControl.GetComponent<TextMeshProUGUI>();
		}

		GuiControl messageTextControl = RootControl.Find("MessageText");
		if (messageTextControl != null)
		{
			descText = messageTextControl.GetComponent<TextMeshProUGUI>();
		}

		rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();

		ContentPanel = RootControl.Find("Content");
		if (ContentPanel != null)
		{
			contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
		}
	}

	public override void OnBackButton()
	{
		formManager.PlaySound("click");
		formManager.HideForm(Type);
	}

	public void SetData(PetData data)
	{
		// Precondition: InitControls must have found both "titleText" and "MessageText", since
		// neither text field is null-checked here.
		titleText.text = localizationManager.PetNickname((int)data.PetType, data.PetSubType);
		descText.text = localizationManager.PetDescription((int)data.PetType, data.PetSubType);
	}

	public override void PlayShowAnimation()
	{
		if (rootFadeEffect != null)
		{
			rootFadeEffect.AlphaShow(true, 0.3f);
		}

		if (contentMoveEffect != null)
		{
			// The content starts 500 units above its resting spot and moves back to zero in 0.3 s,
			// the same duration as the fade.
			ContentPanel.transform.localPosition = new Vector3(0, 500, 0);
			contentMoveEffect.Move(Vector3.zero, 0.3f);
		}
	}

	public override void ResetShowAnimation()
	{
		if (rootFadeEffect != null)
		{
			rootFadeEffect.SetAlpha(1f);
		}

		if (contentMoveEffect != null)
		{
			// The move is stopped first, then the panel is snapped to the same resting position
			// the show animation ends at.
			contentMoveEffect.Stop();
			ContentPanel.transform.localPosition = Vector3.zero;
		}
	}

	public override void Dispose()
	{
		if (cancelButton != null)
		{
			cancelButton.onClick.RemoveAllListeners();
		}

		cancelButton = null;

		if (okButton != null)
		{
			okButton.onClick.RemoveAllListeners();
		}

		titleText = null;
		descText = null;
		rootFadeEffect = null;
		contentMoveEffect = null;

		ContentPanel = null;

		// Listeners are removed and references dropped before the base class does its own cleanup.
		base.Dispose();
	}
}
