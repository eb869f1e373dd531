using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Lobby popup with a title image and text. Its buy button swaps it for the diamond purchase form,
/// and its cancel button just closes it.
/// </summary>
internal class DiscountForm : GuiForm
{
    #region element
    private Button cancelButton;
    private Button buyNowButton;
    private Image titleImage;
    private UrlImageLoader imageLoader;
    private TMPro.TextMeshProUGUI titleText;
    private FadeSpriteEffect rootFadeEffect;
    private MoveControlEffect contentMoveEffect;
    private GuiControl ContentPanel;
    private InAppPurchaseManager inApp;

    #endregion

    #region Interface Function

    public DiscountForm(FormManager formManager)
        : base(formManager, null, null)
    {
    }

    #region Form Property

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.DiscountForm; }
    }

    public override string PrefabName
    {
        get { return "DiscountForm"; }
    }

    #endregion

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // If the base setup produced no root, every element field stays null. The animation
        // methods cope with that, but SetData does not.
        if (Root == null || RootControl == null)
            return;

        InitControls();
    }

    #endregion

    /// <summary>
    /// Each child is optional: a missing child leaves its field null. SetData needs both TitleText
    /// and Titleimage (with its UrlImageLoader) to have been found.
    /// </summary>
    public void InitControls()
    {
        var buyNowButtonControl = RootControl.Find("BuyNowButton");
        if (buyNowButtonControl != null)
        {
            buyNowButton = buyNowButtonControl.GetComponent<Button>();
            buyNowButton.onClick.AddListener(this.BuyButtonClick);
        }

        var cancelButtonControl = RootControl.Find("CancelButton");
        if (cancelButtonControl != null)
        {
            cancelButton = cancelButtonControl.GetComponent<Button>();
            cancelButton.onClick.AddListener(this.CancelButtonClick);
        }

        var TitleTextControl = RootControl.Find("TitleText");
        if (TitleTextControl != null)
        {
            titleText = TitleTextControl.GetComponent<TMPro.TextMeshProUGUI>();
        }

        var TitleimageControl = RootControl.Find("Titleimage");
        if (TitleimageControl != null)
        {
            titleImage = TitleimageControl.GetComponent<Image>();
            imageLoader = TitleimageControl.GetComponent<UrlImageLoader>();
        }

        rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        ContentPanel = RootControl.Find("Content");
        if (ContentPanel != null)
        {
            contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
        }
    }

    public void SetData(string url, string title)
    {
        // The check concatenates before testing, so it passes when either argument is non-empty.
        // For example, url null and title "Sale" gives "Sale", which passes, so both are assigned
        // and the loader gets a null Url.
        if (!string.IsNullOrEmpty(url + title))
        {
            imageLoader.Url = url;
            titleText.text = title;
        }
    }
    #region Private Function

    private void CancelButtonClick()
    {
        // The form closes itself by passing its own Type to the manager.
        formManager.HideForm(Type);

    }

    private void BuyButtonClick()
    {
        // This form is hidden before the purchase form is shown, so the two are never open
        // together.
        formManager.HideForm(Type);
        formManager.ShowForm(FormType.BuyDiamondForm);
    }

    #endregion

    public override void PlayShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            rootFadeEffect.AlphaShow(true, 0.3f);
        }

        if (contentMoveEffect != null)
        {
            // The content snaps 500 units left of its rest position, then slides back to zero over
            // 0.3 seconds while the root fades in over the same time.
            ContentPanel.transform.localPosition = new Vector3(-500, 0, 0);
            contentMoveEffect.Move(Vector3.zero, 0.3f);
        }
    }

    /// <summary>
    /// Jumps straight to the end state of the show animation: fully opaque, with any running slide
    /// stopped and the content at its rest position.
    /// </summary>
    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            rootFadeEffect.SetAlpha(1f);
        }
        if (contentMoveEffect != null)
        {
            contentMoveEffect.Stop();
            ContentPanel.transform.localPosition = Vector3.zero;
        }


    }

    /// <summary>
    /// These overrides only forward to the base form.
    /// </summary>
    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
