/*
 * One sector of a roulette wheel in the lobby. SetReward fills its title, icon and color and
 * caches the icon image and audio source. PlayStep, PlaySpin and GetScreenPosition use those
 * cached objects, so SetReward must run first. The reward id and text are kept and can be read
 * back with GetRewardUniq and GetRewardTxt.
 */
using UnityEngine;
using UnityEngine.UI;

class RouletteSectorFrame : GuiFrame
{

    private const string ICON_EL = "Icon";
    private const string TEXT_EL = "TitleText";
    private const string SECTOR_IMAGE_EL = "SectorImage";
    private const string SND_SRC = "SrcSound";
    private const string SND_UNIQ_STP = "roulette_single_step";
    private const string SND_UNIQ_SPIN = "roulette_spin";

    private Image imageSector;
    private AudioSource srcSound;
    private string text = string.Empty;
    private string uniqId = string.Empty;

    public RouletteSectorFrame(FormManager formManager) : base(formManager)
    {
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "RouletteSectorFrame"; } }

    public GuiControl GetRootControl()
    {
        return RootControl;
    }

    /// <summary>
    /// Moves RootControl 247 units above its parent's origin and turns Root half a turn about z.
    /// </summary>
    public void PreparePosition()
    {
        RootControl.transform.localPosition = new Vector3(0, 247f, 0);
        Root.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180f));
    }

    public void PlayStep()
    {
        formManager.PlaySound(srcSound, SND_UNIQ_STP);
    }

    public void PlaySpin()
    {
        formManager.PlaySound(srcSound, SND_UNIQ_SPIN);
    }

    /// <summary>
    /// Each child is looked up without null checks, so the prefab must contain all four named
    /// elements.
    /// </summary>
    public void SetReward(string uniqId, Sprite spr, string text, Color clr)
    {
        var textEl = RootControl.Find(TEXT_EL);
        var txt = textEl.GetComponent<TMPro.TextMeshProUGUI>();
        txt.text = text;

        var priceEl = RootControl.Find(ICON_EL);
        imageSector = priceEl.GetComponent<Image>();
        imageSector.sprite = spr; 

        var sectorEl = RootControl.Find(SECTOR_IMAGE_EL);
        var img = sectorEl.GetComponent<Image>();
        img.color = clr;

        var soundEl = RootControl.Find(SND_SRC);
        srcSound = soundEl.GetComponent<AudioSource>();

        this.uniqId = uniqId;
        this.text = text;
    }

    /// <summary>
    /// Shows or hides only the icon and title; the colored sector image stays visible either way.
    /// </summary>
    public void Active(bool state)
    {
        var priceEl = RootControl.Find(ICON_EL);
        priceEl.gameObject.SetActive(state);

        var textEl = RootControl.Find(TEXT_EL);
        textEl.gameObject.SetActive(state);
    }

    public Vector3 GetScreenPosition()
    {
        return Utils.GetScreenPosition(imageSector.transform, Utils3D.FindUiCamera().transform);
    }

    public string GetRewardUniq()
    {
        return uniqId;
    }

    public string GetRewardTxt()
    {
        return text;
    }
}
