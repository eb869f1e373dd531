/*
 * The lobby settings window lets the player switch music, sound, notifications and language, open
 * a support page and start a Facebook login. Init calls InitControls, which finds child controls
 * by name, wires their click handlers and subscribes RootControlUpdate to the root control's
 * per-frame update, so Init must run before Show. Show syncs the view with playerData and the
 * current language each time the form opens. A language arrow steps lngIdx around the list of
 * languages, asks formManager to switch, and locks the arrows and the cancel button.
 * RootControlUpdate later unlocks them and rewrites the texts. Dispose detaches button listeners
 * and drops references.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
/// <summary>
/// Форма с настройками игры
/// </summary>
class SettingsForm : GuiForm
{
    // Кнопки с обработчиками событий
    private Button supportButton;
    private Button cancelButton;
    private Button notificationButton;
    private Button btnLngRight;
    private Button btnLngLeft;
    private Button btnMusic;
    private Button btnSound;

    // Тексты с переводами
    TextMeshProUGUI lngTitle;
    TextMeshProUGUI titlle;
    TextMeshProUGUI support;
    TextMeshProUGUI notificationText;
    TextMeshProUGUI versionText;
    TextMeshProUGUI loginUIDText;

    // Кнопка для свича языков
    private int lngIdx;
    /// <summary>
    /// Set while a language switch is pending. RootControlUpdate clears it only once localizationManager.Ready is
    /// true, and only then re-enables the buttons.
    /// </summary>
    private bool lngChanged;

    // Кнопка для включения/выключения нотификаций
    private bool notificationIsActive;
    private Image notificationOnImage;
    private Image notificationOffImage;

    // Эффект для эффектменеджера (анимация окна)
    private FadeSpriteEffect rootFadeEffect;
    private MoveControlEffect contentMoveEffect;
    private GuiControl contentPanel;
    /// <summary>
    /// Optional. onFbClick calls Login only when a non-null instance was passed in.
    /// </summary>
    FacebookSocialNetwork facebook = null;

    /// <summary>
    /// Set once by the constructor. InitControls reads it for the version label and OnSupportClick
    /// reads it for the support address.
    /// </summary>
    readonly AppConfig cfg;

    // Конструктор - передаем скриптам-родителям менеджер и ссылку на трансформ
    public SettingsForm(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData, FacebookSocialNetwork facebook, AppConfig cfg) : base(formManager, null, playerData)
    {
        // localizationManager is GuiForm's and is assigned here. Show and the update handler call
        // it with no null check.
        this.localizationManager = localizationManager;
        this.facebook = facebook;
        this.cfg = cfg;
    }

    /// <summary>
    /// Сцена, к которой привязаны формы
    /// </summary>
    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    /// <summary>
    /// Тип скрипта-формы
    /// </summary>
    public override FormType Type
    {
        get { return FormType.SettingsForm; }
    }

    /// <summary>
    /// Имя префаба для формы
    /// </summary>
    public override string PrefabName
    {
        get { return "SettingsForm"; }
    }

    /// <summary>
    /// Инициализация формы
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Without Root and RootControl no child can be looked up, so InitControls is skipped and
        // every control field stays unassigned.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }

    /// <summary>
    /// Инициализации компонентов пользовательского интерфейса (кнопки, числовые поля и т.д.)
    /// </summary>
    private void InitControls()
    {
        // Only Support, Cancel, Notifications, the two notification images, the version text and
        // the login ID text are null-checked. The language arrows, LangTitle, Title, SupportText,
        // NotificationsText, MusicBtn, SoundBtn and FacebookButton are dereferenced directly, so
        // those children must exist in the prefab.
        GuiControl supportButtonControl = RootControl.Find("SupportButton");
        if (supportButtonControl != null)
        {
            supportButton = supportButtonControl.GetComponent<Button>();
            supportButton.onClick.AddListener(OnSupportClick);
        }

        GuiControl cancelButtonControl = RootControl.Find("CancelButton");
        if (cancelButtonControl != null)
        {
            cancelButton = cancelButtonControl.GetComponent<Button>();
            cancelButton.onClick.AddListener(OnBackButton);
        }

        GuiControl notificationButtonControl = RootControl.Find("NotificationsButton");
        if (notificationButtonControl != null)
        {
            notificationButton = notificationButtonControl.GetComponent<Button>();
            // notificationIsActive is loaded from playerData only when the button exists;
            // otherwise it keeps its default of false.
            notificationButton.onClick.AddListener(OnNotificationButtonClick);
            // Устанавливаем состояние
            notificationIsActive = playerData.NotificationEnable;
        }

        GuiControl contentNotificationOnControl = RootControl.Find("NotificationsOn");
        if (contentNotificationOnControl != null)
        {
            notificationOnImage = contentNotificationOnControl.GetComponent<Image>();
        }
        GuiControl contentNotificationOffControl = RootControl.Find("NotificationsOff");
        if (contentNotificationOffControl != null)
        {
            notificationOffImage = contentNotificationOffControl.GetComponent<Image>();
        }

        btnLngRight = RootControl.Find("BtnRight").GetComponent<Button>();
        btnLngRight.onClick.AddListener(onBtnLngRightClick);

        btnLngLeft = RootControl.Find("BtnLeft").GetComponent<Button>();
        btnLngLeft.onClick.AddListener(onBtnLngLeftClick);

        lngTitle = RootControl.Find("LangTitle").GetComponent<TextMeshProUGUI>();

        GuiControl versionsText = RootControl.Find("VersionText");
        if (versionsText != null)
        {
            versionText = versionsText.GetComponent<TextMeshProUGUI>();
            // For example, Version "1.2" displays "VER: 1.2"; a null or empty version leaves the
            // label blank.
            versionText.text = (!string.IsNullOrEmpty(cfg.Version)) ? "VER: " + cfg.Version : string.Empty;
        }

        GuiControl loginUIDTextControl = RootControl.Find("LoginUIDText");
        if (loginUIDTextControl != null)
        {
            loginUIDText = loginUIDTextControl.GetComponent<TextMeshProUGUI>();
            // Shows LoginUID when it is non-empty, otherwise falls back to LocalUID.
            loginUIDText.text = (!string.IsNullOrEmpty(playerData.LoginUID)) ? playerData.LoginUID : playerData.LocalUID;
        }

        titlle = RootControl.Find("Title").GetComponent<TextMeshProUGUI>();
        support = RootControl.Find("SupportText").GetComponent<TextMeshProUGUI>();
        notificationText = RootControl.Find("NotificationsText").GetComponent<TextMeshProUGUI>();

        btnMusic = RootControl.Find("MusicBtn").GetComponent<Button>();
        btnMusic.onClick.AddListener(onMusciClick);

        btnSound = RootControl.Find("SoundBtn").GetComponent<Button>();
        btnSound.onClick.AddListener(onSoundClick);

        Button facebookButton = RootControl.Find("FacebookButton").GetComponent<Button>();
        facebookButton.onClick.AddListener(onFbClick);

        rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        contentPanel = RootControl.Find("Content");
        if (contentPanel != null)
        {
            contentMoveEffect = contentPanel.GetComponent<MoveControlEffect>();
        }

        // This handler is what completes a language switch begun in onChangeLngBtnClick.
        RootControl.OnUpdate += RootControlUpdate;
    }

    private void RootControlUpdate(object sender, System.EventArgs e)
    {
        // Runs every update but does work only once per switch. The flag is set by an arrow click,
        // and Ready must also be true, so the texts are never translated from a half-loaded
        // language.
        if (lngChanged && localizationManager.Ready)
        {
            lngChanged = false;
            btnLngRight.enabled = true;
            btnLngLeft.enabled = true;
            cancelButton.enabled = true;

            // Only these three labels are re-translated here. The language label was re-keyed
            // through its TextControl at click time.
            titlle.text = localizationManager.Translate("settings");
            support.text = localizationManager.Translate("support");
            notificationText.text = localizationManager.Translate("notification");
        }
    }

    private void updateSoundMusicIcons(Button btn, bool enable)
    {
        // Only the IconOff child is toggled, shown when the setting is off; for example, enable
        // false makes IconOff active.
        GuiControl offIcon = btn.GetComponent<GuiControl>().Find("IconOff");
        offIcon.gameObject.SetActive(!enable);
    }

    void onMusciClick() 
    {
        // The flag is flipped before the icon update so the icon reflects the new value.
        playerData.MusicEnable = !playerData.MusicEnable;
        
        formManager.PlaySound("click");
        updateSoundMusicIcons(btnMusic, playerData.MusicEnable);
    }

    void onSoundClick()
    {
        playerData.SoundEnable = !playerData.SoundEnable;
        
        formManager.PlaySound("click");
        updateSoundMusicIcons(btnSound, playerData.SoundEnable);
    }

    void onBtnLngRightClick()
    {
        formManager.PlaySound("click");
        onChangeLngBtnClick(true);
    }

    void onBtnLngLeftClick()
    {
        formManager.PlaySound("click");
        onChangeLngBtnClick(false);
    }

    void onChangeLngBtnClick(bool right)
    {
        formManager.PlaySound("click");
        List<int> allLng = localizationManager.GetAllLanguages();

        // Stepping wraps in both directions. With 4 languages, index 0 going left gives -1, then
        // (-1+4)%4 = 3; index 3 going right gives 4, then 8%4 = 0. Adding Count keeps the dividend
        // non-negative, because C# % keeps the dividend's sign. The list must not be empty, or %
        // divides by zero.
        lngIdx = lngIdx + (right ? 1 : -1); 
        lngIdx = (lngIdx + allLng.Count) % allLng.Count;
        int code = allLng[lngIdx];

        TextControl textControl = lngTitle.gameObject.GetComponent<TextControl>();
        if (textControl != null)
        {
            // Sets the label's source text to a key built from the code; for example, code 3 gives
            // "!_lng_3_!".
            textControl.OriginalText = "!_lng_" + code + "_!";
        }
        // The switch is started here, and lngChanged plus the disabled buttons hold the form until
        // RootControlUpdate sees the new language ready. Disabling the Button components blocks
        // further arrow and back clicks in the meantime.
        formManager.UpdateLocalization(code);
        lngChanged = true;

        btnLngRight.enabled = false;
        btnLngLeft.enabled = false;
        cancelButton.enabled = false;
    }

    private void OnNotificationButtonClick()
    {
        formManager.PlaySound("click");
        // The images are swapped according to the old state, then the state is flipped and saved.
        // The result matches what SetNotificationButtonView shows for the new value.
        if (!notificationIsActive)
        {
            //Turn on
            notificationOffImage.gameObject.SetActive(false);
            notificationOnImage.gameObject.SetActive(true);
        }
        else
        {
            //Turn off
            notificationOffImage.gameObject.SetActive(true);
            notificationOnImage.gameObject.SetActive(false);
        }
        notificationIsActive = !notificationIsActive;
        playerData.NotificationEnable = notificationIsActive;
    }

    void updateLngIdx()
    {
        List<int> allLng = localizationManager.GetAllLanguages();
        // Finds the position of the current language code in the list so arrow steps start from
        // the language shown. If the code is absent, lngIdx keeps its previous value.
        for (int i = 0; i < allLng.Count; i++)
        {
            if (allLng[i] == localizationManager.currentLanguageCode)
            {
                lngIdx = i;
                break;
            }
        }
    }

    private void OnSupportClick()
    {
        // The address is SupportUrl followed by "?loginId=" and the player's LoginId, passed to
        // Application.OpenURL.
        string url = cfg.SupportUrl + "?loginId=" + playerData.LoginId;
        Application.OpenURL(url);
    }

    /// <summary>
    /// Возвращаемся в лобби
    /// </summary>
    public override void OnBackButton()
    {
            // Also bound to CancelButton's click. It hides this form by its own Type.
            formManager.PlaySound("click");
            formManager.HideForm(Type);

    }

    void onFbClick()
    {
        // formManager and facebook are both null-checked here, unlike in the other handlers.
        if (formManager != null)
        {
            formManager.PlaySound("click");
        }

        if (facebook != null)
        {
            this.facebook.Login();
        }
    }

    /// <summary>
    /// Запускает анимацию появления формы
    /// </summary>
    public override void PlayShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            // The fade and the slide both last 0.3 seconds.
            rootFadeEffect.AlphaShow(true, 0.3f);
        }
        if (contentMoveEffect != null)
        {
            // The content starts 500 units to the left and moves to its local origin.
            contentPanel.transform.localPosition = new Vector3(-500, 0, 0);
            contentMoveEffect.Move(Vector3.zero, 0.3f);
        }
    }

    /// <summary>
    /// Сброс анимации формы
    /// </summary>
    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            // Undoes PlayShowAnimation: full opacity, slide stopped, content back at its resting
            // position.
            rootFadeEffect.SetAlpha(1);
        }
 
        if (contentMoveEffect != null)
        {
            contentMoveEffect.Stop();
            contentPanel.transform.localPosition = Vector3.zero;
        }
    }

    private void SetNotificationButtonView()
    {
        // Called by Show to match the images to notificationIsActive, which only InitControls
        // loads from playerData.
        if (notificationIsActive)
        {
            //Turn on view
            notificationOffImage.gameObject.SetActive(false);
            notificationOnImage.gameObject.SetActive(true);
        }
        else
        {
            //Turn off view
            notificationOffImage.gameObject.SetActive(true);
            notificationOnImage.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Показать форму
    /// </summary>
    public override void Show()
    {
        base.Show();
        SetNotificationButtonView();
        // The language label is translated from "lng_" plus the current code; for example, code 3
        // gives the key "lng_3".
        lngTitle.text = localizationManager.Translate("lng_"+localizationManager.currentLanguageCode);

        // Resynchronizes lngIdx on every show so the first arrow click steps from the language
        // actually in use.
        updateLngIdx();

        // Icons are refreshed from playerData because the music and sound flags may have changed
        // while the form was hidden.
        updateSoundMusicIcons(btnMusic, playerData.MusicEnable);
        updateSoundMusicIcons(btnSound, playerData.SoundEnable);
    }

    public override void Dispose()
    {
        // Each stored button's listeners are removed before its reference is dropped. The label,
        // image, effect and Facebook references are then nulled so the form holds no scene
        // objects.
        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
            cancelButton = null;
        }
        if (supportButton != null)
        {
            supportButton.onClick.RemoveAllListeners();
            supportButton = null;
        }
        if (notificationButton != null)
        {
            notificationButton.onClick.RemoveAllListeners();
            notificationButton = null;
        }
        if (btnLngRight != null)
        {
            btnLngRight.onClick.RemoveAllListeners();
            btnLngRight = null;
        }
        if (btnLngLeft != null)
        {
            btnLngLeft.onClick.RemoveAllListeners();
            btnLngLeft = null;
        }
        if (btnMusic != null)
        {
            btnMusic.onClick.RemoveAllListeners();
            btnMusic = null;
        }
        if (btnSound != null)
        {
            btnSound.onClick.RemoveAllListeners();
            btnSound = null;
        }

        lngTitle = null;
        titlle = null;
        support = null;
        notificationText = null;

        facebook = null;
        notificationOnImage = null;
        notificationOffImage = null;

        rootFadeEffect = null;
        contentMoveEffect = null;
        contentPanel = null;
    }
}
