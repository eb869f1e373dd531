/*
 * Renders one day's tile in a daily bonus list. The constructor fixes the day number, and SetData
 * later fills in the prize sprite, its count and whether the prize was already received.
 */
using UnityEngine;
using UnityEngine.UI;


class DailyBonusFrame : GuiFrame
{
    Image prizeIcon;
    TMPro.TextMeshProUGUI dayNumText;
    TMPro.TextMeshProUGUI dayNumTextRecieved;
    TMPro.TextMeshProUGUI prizeCount;
    int dayNum = -1;
    public DailyBonusFrame(int dayNum, FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        // localizationManager is the localization service used by Translate below.
        this.localizationManager = localizationManager;
        this.dayNum = dayNum;
    }

    public override string PrefabName
    {
        get
        {
            return "DailyBonusFrame";
        }
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    protected override void InitFormControls()
    {
        // Each lookup is chained without a null check, so the prefab must contain all four named
        // children.
        prizeIcon = RootControl.Find("PrizeIcon").GetComponent<Image>();
        dayNumText = RootControl.Find("DayNumText").GetComponent<TMPro.TextMeshProUGUI>();
        dayNumTextRecieved = RootControl.Find("DayNumTextRecieved").GetComponent<TMPro.TextMeshProUGUI>();
        prizeCount = RootControl.Find("PrizeCount").GetComponent<TMPro.TextMeshProUGUI>();
    }
    
    public void SetData(Sprite prize, int count, bool recived)
    {
        // Both labels get the same text: for day 3, the translated "day" word followed by " 3".
        // The received flag then shows one label and hides the other.
        var text = localizationManager.Translate("day") + " " + dayNum.ToString();
        dayNumText.text = text;
        dayNumTextRecieved.text = text;
        dayNumTextRecieved.gameObject.SetActive(recived);
        dayNumText.gameObject.SetActive(!recived);
        prizeIcon.sprite = prize;
        prizeCount.text = count.ToString();
    }
}
