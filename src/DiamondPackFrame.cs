/*
 * Describes a purchasable diamond pack and displays it as a shop tile whose button starts an
 * in-app purchase. A DiamondPackData is either full, from the long constructor, or an empty
 * placeholder that carries only BirdUniq. The frame's Data setter sends null to ResetData and
 * anything else to SetData. SetData fills the texts, sets the offer badge and loads the pack icon
 * from BirdUniq. The buy click reads Sku and PointId from the stored pack.
 */
using UnityEngine;
using UnityEngine.UI;


class DiamondPackData
{
    public DiamondPackData(int count, string bonus, float price, string uniq, OfferType offer, string sku, 
                            int pointId, string currency, string item)
    {
        Count = count;
        Bonus = bonus;
        Price = price;
        BirdUniq = uniq;
        Offer = offer;
        Sku = sku;
        PointId = pointId;
        Currency = currency;
        IsEmpty = false;
        Item = item;
    }

    /// <summary>
    /// Placeholder pack: only BirdUniq is set, so the icon still loads while the texts show dashes.
    /// </summary>
    public DiamondPackData(string uniq)
    {
        BirdUniq = uniq;
        IsEmpty = true;
    }

    public int Count { get; private set; }
    public string Bonus { get; private set; }
    public string Currency { get; private set; }
    public float Price { get; private set; }
    public string BirdUniq { get; private set; }
    public OfferType Offer { get; private set; }
    public string Sku { get; private set; }
    /// <summary>
    /// Unlike the other properties, PointId can change after construction; it is the value passed
    /// to Buy on click.
    /// </summary>
    public int PointId { get; set; }
    public bool IsEmpty { get; private set; }

    public string Item { get; private set; }
}


class DiamondPackFrame : GuiFrame
{
    TMPro.TextMeshProUGUI buyButtonText;
    TMPro.TextMeshProUGUI diamondCount;
    TMPro.TextMeshProUGUI bonusCountText;
    TMPro.TextMeshProUGUI priceOfferText;
    Image packImage;
    GuiControl priceOffer;
    Button buyButton;
    DiamondPackData data;
    InAppPurchaseManager inApp = null;
    PlayerPersistentData pData = null;
    GameAnalyticsManager gameAnalytics;

    public DiamondPackFrame(FormManager formManager,
                            LocalizationManager localizationManager,
                            InAppPurchaseManager inApp,
                            PlayerPersistentData pData,
                            GameAnalyticsManager gameAnalytics)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.inApp = inApp;
        this.pData = pData;
        this.gameAnalytics = gameAnalytics;
    }

    public DiamondPackData Data
    {
        get
        {
            return data;
        }
        set
        {
            // OnBuyButtonClick reads this stored pack. Assigning through the property keeps the
            // click and the display in step, while calling SetData directly updates only the
            // display.
            data = value;
            if (data == null)
                ResetData();
            else
                SetData(data);
        }
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "DiamondPackFrame";
        }
    }

    protected override void InitFormControls()
    {
        // A missing child leaves its field null, and SetData guards most writes against that.
        GuiControl container;
        container = RootControl.Find("PackImage");
        if (container != null)
            packImage = container.GetComponent<Image>();
        container = RootControl.Find("buyButtonText");
        if (container != null)
            buyButtonText = container.GetComponent<TMPro.TextMeshProUGUI>();
        container = RootControl.Find("diamondCount");
        if (container != null)
            diamondCount = container.GetComponent<TMPro.TextMeshProUGUI>();
        container = RootControl.Find("bonusCount");
        if (container != null)
            bonusCountText = container.GetComponent<TMPro.TextMeshProUGUI>();
        container = RootControl.Find("offerText");
        if (container != null)
            priceOfferText = container.GetComponent<TMPro.TextMeshProUGUI>();
        priceOffer = RootControl.Find("PriceOffer");

        container = RootControl.Find("BuyButton");
        if (container != null)
        {
            buyButton = container.GetComponent<Button>();

            // Dispose removes this listener again.
            buyButton.onClick.AddListener(OnBuyButtonClick);
        }
    }

    public void SetData(DiamondPackData packData)
    {
        if (packData.IsEmpty)
        {
            if (buyButton != null)
                buyButton.gameObject.SetActive(false);

            if (buyButtonText != null)
                buyButtonText.text = "-";
            if (diamondCount != null)
                diamondCount.text = "-";
            if (bonusCountText != null)
                bonusCountText.text = "";
        }
        else
        {
            if (buyButton != null)
                buyButton.gameObject.SetActive(true);

            if (buyButtonText != null)
                buyButtonText.text = packData.Currency;
            if (diamondCount != null)
                diamondCount.text = packData.Count.ToString();
            if (bonusCountText != null)
            {
                // Bonus is inserted as {0} into the translated "bonus" pattern; a null or empty
                // bonus clears the text.
                if (!string.IsNullOrEmpty(packData.Bonus))
                {
                    string txt = localizationManager.Translate("bonus");
                    bonusCountText.text = string.Format(txt, packData.Bonus);
                }
                else
                {
                    bonusCountText.text = string.Empty;
                }
            }
        }
        // Runs for empty and full packs alike, so the badge always follows Offer.
        GetTextByOfferType(packData.Offer);

        if (packImage != null)
        {
            // The icon comes from BirdUniq, which both constructors set.
            packImage.sprite = formManager.GetItemIcon(packData.BirdUniq);
            packImage.gameObject.SetActive(true);
        }
    }


    void GetTextByOfferType(OfferType offer)
    {
        // None hides the badge, and the other two cases show it with a translated label; any other
        // value leaves the badge as it was.
        switch (offer)
        {
            case OfferType.None:
                priceOffer.gameObject.SetActive(false);
                break;
            case OfferType.BestPrice:
                priceOffer.gameObject.SetActive(true);
                priceOfferText.text = localizationManager.Translate("best_price");

                break;
            case OfferType.MostPopular:
                priceOffer.gameObject.SetActive(true);
                priceOfferText.text = localizationManager.Translate("most_popular");
                break;
        }
    }

    void OnBuyButtonClick()
    {
        // All three must hold: an InAppPurchaseManager, a server record for the player and
        // initialised purchase data. Otherwise a one-button message box reports no server
        // connection.
        if (inApp != null && pData.HasServerRecord && inApp.InitData)
        {
            inApp.Buy(data.Sku, pData.LoginId, data.PointId);
        }
        else
        {
            formManager.ShowMessageBox(MessageBoxType.OneButtonMessage, "no_server_connection", "yes_text", "no_text", null, null);
            return;
        }
    }

    void ResetData()
    {
        // Unlike SetData, each control is written here without a null check, so this relies on
        // InitFormControls having found all of them.
        buyButtonText.text = string.Empty;
        diamondCount.text = string.Empty;
        bonusCountText.text = string.Empty;
        priceOfferText.text = string.Empty;
        // The image is hidden here until SetData shows it again.
        packImage.gameObject.SetActive(false);
    }

    public override void Dispose()
    {
        // Removing the click listener releases the handler bound in InitFormControls.
        if (buyButton != null)
            buyButton.onClick.RemoveAllListeners();
        buyButton = null;
        buyButtonText = null;
        diamondCount = null;
        bonusCountText = null;
        priceOfferText = null;
        packImage = null;
        base.Dispose();
    }
}
