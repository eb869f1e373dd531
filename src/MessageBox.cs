/*
 * A lobby message dialog: Init builds the base form, then InitControls finds the buttons, texts
 * and effects under RootControl by name, leaving a field null when its child is absent. SetData
 * fills in translated texts and chooses which buttons show and where OK sits. Clicks on OK and
 * Cancel play a click sound and report to formManager through MessageBoxAccept or
 * MessageBoxCancel. The show animation fades the root and grows the content panel, the reset puts
 * both in their final shown state, and Dispose removes the listeners before base disposal.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class MessageBox : GuiForm
{
	/// <summary>
	/// X positions for the OK button: 0 when it is the only button, -210 in the two-button layout
	/// so it leaves room for Cancel.
	/// </summary>
	const int _POS_OK_ONE = 0;
	const int _POS_OK_TWO = -210;

	Button okButton;
	Button cancelButton;
	TextMeshProUGUI messageText;
	TextMeshProUGUI okButtonText;
	TextMeshProUGUI cancelButtonText;

	FadeSpriteEffect	rootFadeEffect;
	ScaleControlEffect	contentScaleEffect;
	GuiControl			ContentPanel;

	public MessageBox(FormManager formManager)
		: base(formManager, null, null)
	{}

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	public override FormType Type { get { return FormType.MessageBox; } }
	public override string PrefabName	{ get { return "MessageBox"; } }



	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);

		// Если фома не была создана, то выхдим сразу
		if(Root == null || RootControl == null)
			return;

		// Runs only once the base has created the form, since every lookup goes through
		// RootControl.
		InitControls();
	}

	// Поиск и настройка контролов формы
	public void InitControls()
	{
		// Кнопка OK
		var okButtonControl = RootControl.Find("OkButton");
		if(okButtonControl != null)
		{
			okButton = okButtonControl.GetComponent<Button>();
			okButton.onClick.AddListener(okButtonClick);
		}

		// Кнопка Cancel
		var cancelButtonControl = RootControl.Find("CancelButton");
		if(cancelButtonControl != null)
		{
			cancelButton = cancelButtonControl.GetComponent<Button>();
			// Cancel shares the back-button handler, so both paths end in MessageBoxCancel.
			cancelButton.onClick.AddListener(OnBackButton);
		}

		// Текст сообщения
		var xText = RootControl.Find("messageText");
		if(xText != null)
		{
			messageText = xText.GetComponent<TextMeshProUGUI>();
		}

		// Текст ОК
		var okButtonTextControl = RootControl.Find("okButtonText");
		if(okButtonTextControl != null)
		{
			okButtonText = okButtonTextControl.GetComponent<TextMeshProUGUI>();
		}

		// Текст нопки Cancel
		GuiControl cancelButtonTextControl = RootControl.Find("cancelButtonText");
		if(cancelButtonTextControl != null)
		{
			cancelButtonText = cancelButtonTextControl.GetComponent<TextMeshProUGUI>();
		}

		// Эффекты
		rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
		ContentPanel = RootControl.Find("Content");
		if(ContentPanel != null)
		{
			contentScaleEffect = ContentPanel.GetComponent<ScaleControlEffect>();
		}
	}


	// Кнопка ОК
	void okButtonClick()
	{
		// Without a formManager the click does nothing, not even the sound.
		if(formManager != null)
		{
			// Звук щелчка
			formManager.PlaySound("click");
			formManager.MessageBoxAccept();
		}
	}

	// Назад
	public override void OnBackButton()
	{
		if(formManager != null)
		{
			// Звук щелчка
			formManager.PlaySound("click");
			formManager.MessageBoxCancel();
		}
	}


	/// <summary>
	/// Texts go through Translator before display. Only the x of the OK button changes with the
	/// type; its y and z are kept.
	/// </summary>
	public void SetData(MessageBoxType type, string text, string okText, string cancelText)
	{
		// Устанавливаем сообщение окна
		if(messageText != null)
			messageText.text = Translator.Translate(text);

		// Текст OK
		if(okButtonText != null)
			okButtonText.text = Translator.Translate(okText);

		if(cancelText != null)
			cancelButtonText.text = Translator.Translate(cancelText);

		// Активация/деактивация кнопок
		Transform okTranform = okButton.gameObject.transform;
		// A type that matches no case leaves button visibility and OK position as a previous call
		// set them.
		switch(type)
		{
			case MessageBoxType.Empty:
				// Отключаем кнопки
				if(okButton != null)
					okButton.gameObject.SetActive(false);

				if(cancelButton != null)
					cancelButton.gameObject.SetActive(false);
				break;

			// OK moves to x 0 and Cancel is hidden, so the dialog shows a single button.
			case MessageBoxType.OneButtonMessage:
				// Устанавливаем положение кнопки
				okTranform.localPosition = new Vector3(_POS_OK_ONE, okTranform.localPosition.y,
					okTranform.localPosition.z);
				// Отключаем кнопку Cancel
				cancelButton.gameObject.SetActive(false);
				break;

			// OK moves to x -210 and Cancel is made visible again, undoing an earlier one-button
			// or empty setup.
			case MessageBoxType.TwoButtonsMessage:
				// Устанавливаем положение кнопки
				okTranform.localPosition = new Vector3(_POS_OK_TWO, okTranform.localPosition.y,
					okTranform.localPosition.z);
				// Включаем кнопку Cancel
				cancelButton.gameObject.SetActive(true);
				break;
		}
	}



	// Запуск анимации появления формы
	public override void PlayShowAnimation()
	{
		if(rootFadeEffect != null)
			rootFadeEffect.AlphaShow(true, 0.3f);

		if(contentScaleEffect != null)
		{
			// Scale is zeroed first so the content grows from nothing instead of jumping from its
			// current size.
			ContentPanel.transform.localScale = Vector3.zero;
			contentScaleEffect.PlayFormShowAnimation();
		}
	}


	// Сброс состояния анимации появления формы
	public override void ResetShowAnimation()
	{
		if(rootFadeEffect != null)
			rootFadeEffect.SetAlpha(1.0f);

		if(contentScaleEffect != null)
		{
			// The scale effect is stopped before setting scale one so it cannot overwrite that
			// value afterwards.
			contentScaleEffect.Stop();
			ContentPanel.transform.localScale = Vector3.one;
		}
	}


	public override void Show()
	{
		base.Show();
	}


	public override void Hide()
	{
		base.Hide();
	}

	/// <summary>
	/// Listeners are removed while the button references still exist; the effect fields and
	/// ContentPanel are not cleared here.
	/// </summary>
	public override void Dispose()
	{
		// Удаляем слушателей событий
		if(okButton != null)
			okButton.onClick.RemoveAllListeners();		

		if(cancelButton != null)
			cancelButton.onClick.RemoveAllListeners();

		// Удаляем ссылки
		okButton	= null;
		cancelButton	= null;
		messageText		= null;
		okButtonText	= null;
		cancelButtonText= null;

		base.Dispose();
	}
}
