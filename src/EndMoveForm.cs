/*
 * Offers the player extra moves for an in-app purchase when moves run out. The constructor
 * subscribes to the purchase manager's success event, and the buy button starts an "add_moves"
 * purchase. A matching success adds countOfMove moves and hides the form. Closing the form instead
 * tells the form manager that no moves were added. Show fills the texts each time the form opens,
 * including the price from the purchase manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class EndMoveForm : GuiForm
{
  const int ADD_MOVES_POINT_ID = 1114375;
  Button buyButton;
  Button cancelButton;
  TextMeshProUGUI messageText;
  TextMeshProUGUI buyButtonText;
  TextMeshProUGUI priceText;
  TextMeshProUGUI movesCountText;
  readonly InAppPurchaseManager inApp;

  FadeSpriteEffect rootFadeEffect;
  ScaleControlEffect contentScaleEffect;

  /// <summary>
  /// Number of moves granted per purchase; it is also shown on the button and in movesCountText.
  /// </summary>
  int countOfMove = 5;

  GuiControl ContentPanel;

  public EndMoveForm(FormManager formManager, InAppPurchaseManager inApp, PlayerPersistentData pData)
    : base(formManager, null, pData)
  {
    this.inApp = inApp;
    inApp.OnPurchaseSucceededUnverified += inApp_PurchaseSucceeded;
  }

  void inApp_PurchaseSucceeded(string productId)
  {
    // Success events for other product ids are ignored, so this form reacts only to its own
    // product.
    if(productId == "add_moves")
    {
      AddMoveCount();
      formManager.HideForm(FormType.EndMoveForm);
    }
  }

  public override GuiSceneType Scene
  {
    get { return GuiSceneType.Lobby; }
  }

  public override FormType Type
  {
    get { return FormType.EndMoveForm; }
  }

  public override String PrefabName
  {
    get { return "EndMoveForm"; }
  }

  public override void Init(GameObject sceneRoot)
  {
    base.Init(sceneRoot);
    if (Root == null || RootControl == null)
      return;
    InitControls();
  }

  public void InitControls()
  {
    GuiControl buyButtonGuiControl = RootControl.Find("BuyButton");
    if (buyButtonGuiControl != null)
    {
      buyButton = buyButtonGuiControl.GetComponent<Button>();
      buyButton.onClick.AddListener(BuyButtonClick);
    }
    GuiControl cancelButtonGuiControl = RootControl.Find("CancelButton");
    if (cancelButtonGuiControl != null)
    {
      cancelButton = cancelButtonGuiControl.GetComponent<Button>();
      cancelButton.onClick.AddListener(OnBackButton);
    }
    {
      GuiControl messageTextGuiControl = RootControl.Find("messageText");
      if (messageTextGuiControl != null)
      {
        messageText = messageTextGuiControl.GetComponent<TextMeshProUGUI>();
      }
      GuiControl buyButtonTextGuiControl = RootControl.Find("buyButtonText");
      if (buyButtonTextGuiControl != null)
      {
        buyButtonText = buyButtonTextGuiControl.GetComponent<TextMeshProUGUI>();
      }
      GuiControl priceTextGuiControl = RootControl.Find("priceText");
      if (priceTextGuiControl != null)
      {
        priceText = priceTextGuiControl.GetComponent<TextMeshProUGUI>();
      }
      GuiControl movesCountTextGuiControl = RootControl.Find("movesCountText");
      if (movesCountTextGuiControl != null)
      {
        movesCountText = movesCountTextGuiControl.GetComponent<TextMeshProUGUI>();
      }
    }

    rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();

    ContentPanel = RootControl.Find("Content");
    if (ContentPanel != null)
    {
      contentScaleEffect = ContentPanel.GetComponent<ScaleControlEffect>();
    }
  }

  private void BuyButtonClick()
  {
    formManager.PlaySound("click");
    // A purchase is started only when the player has a server record, and the call passes the
    // login id and ADD_MOVES_POINT_ID. Otherwise a one-button no-connection message is shown, with
    // no callbacks.
    if (playerData.HasServerRecord)
    {
      inApp.Buy("add_moves", playerData.LoginId, ADD_MOVES_POINT_ID);
    }
    else
    {
      formManager.ShowMessageBox(
        MessageBoxType.OneButtonMessage,
        "no_server_connection",
        "yes_text",
        "no_text",
        null,
        null
        );
    }
  }

  private void AddMoveCount()
  {
    formManager.SetMove(countOfMove);
  }

  public override void OnBackButton()
  {
    if (formManager != null)
    {
      formManager.PlaySound("click");
      formManager.HideForm(FormType.EndMoveForm);
      // Cancelling tells the form manager, after the form is hidden, that no extra moves were
      // bought.
      formManager.NoAdditionalMoves();
    }
  }

  private void SetData()
  {
    messageText.text = localizationManager.Translate("buy_move");
    // Colons are trimmed from both ends of the translation, so "Moves:" becomes "Moves", giving "5
    // Moves".
    buyButtonText.text = string.Format("{0} {1}", countOfMove, localizationManager.Translate("location_moves").Trim(new char[] { ':' }));
    movesCountText.text = string.Format("{0}", countOfMove);
  }

  public override void PlayShowAnimation()
  {
    if (rootFadeEffect != null)
    {
      rootFadeEffect.AlphaShow(true, 0.3f);
    }
    if (contentScaleEffect != null)
    {
      // The content scales up from zero while the root fades in over 0.3 seconds.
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
    // The texts are set before the base show. The price is read from PayItemMoves on every show,
    // so it follows whatever the purchase manager currently holds.
    SetData();
    base.Show();

    priceText.text = inApp.PayItemMoves.pointCurrency;
  }

  public override void Hide()
  {
    base.Hide();
  }

  public override void Dispose()
  {
    if (buyButton != null)
    {
      buyButton.onClick.RemoveAllListeners();
    }
    if (cancelButton != null)
    {
      cancelButton.onClick.RemoveAllListeners();
    }
    {
      buyButton = null;
      cancelButton = null;
      messageText = null;
      buyButtonText = null;
      priceText = null;
      movesCountText = null;

      // Listeners are removed and references cleared before the base cleanup runs.
      base.Dispose();
    }
  }
}
