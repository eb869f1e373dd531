/*
 * Draws one tier of a pet's upgrade track: a background chosen by pet type, the pet sprite for
 * that tier, and either an owned marker or the level the tier requires. SetData turns the tier
 * index into a required level of id × 5 and compares it with the pet's grade.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class BirdLevelUpgradeFrame : GuiFrame
{

    private const string FRUIT_BUTTON = "s_b_";
    /// <summary>
    /// Level spacing between tiers: tier n requires level n × 5.
    /// </summary>
    private const int UPGRADE_STEP = 5;
    private const int HD_SCALE_MULTIPLIER = 1;

    Image backgroundImage, havingBirdImage, birdImage;
    TextMeshProUGUI birdLevelText;

    public BirdLevelUpgradeFrame(FormManager formManager) : base(formManager) { }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "BirdLevelUpgradeFrame"; }
    }

    protected override void InitFormControls()
    {
        GuiControl control = RootControl.Find("background");
        if (control != null)
        {
            backgroundImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("havingBirdImage");
        if (control != null)
        {
            havingBirdImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("birdImage");
        if (control != null)
        {
            birdImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("birdLevelText");
        if (control != null)
        {
            birdLevelText = control.GetComponent<TextMeshProUGUI>();
        }
    }

    /// <summary>
    /// For id 2, birdLevel is 10 and the sprite grade is (10 + 5) / 5 = 3. With PetGrade 12 the
    /// tier shows as owned. With PetGrade 7 it shows "10" and a black silhouette. Tier 0 always
    /// counts as owned.
    /// </summary>
    public void SetData(int id, PetData data)
    {
        // The background sprite name is the prefix followed by the pet type number.
        string backgroundTextureName = FRUIT_BUTTON + (int)data.PetType;
        backgroundImage.sprite = formManager.GetBigItemIcon(backgroundTextureName);

        int birdLevel = id * UPGRADE_STEP;

        if (birdImage != null)
        {
            // The grade passed for the sprite always works out to id + 1.
            CreateBird((int)data.PetType, data.PetSubType, ((birdLevel + UPGRADE_STEP) / UPGRADE_STEP));

            if ((birdLevel == 0) || birdLevel <= data.PetGrade)
            {
                birdLevelText.text = string.Empty;
                havingBirdImage.gameObject.SetActive(true);
                birdImage.color = Color.white;
            }
            else
            {
                birdLevelText.text = birdLevel.ToString();
                havingBirdImage.gameObject.SetActive(false);
                birdImage.color = Color.black;
            }
        }
    }

    /// <summary>
    /// Applies the upgrade sprite and a material looked up by the sprite's texture name, then sizes
    /// the image natively. The size is scaled by 1 on HD resolution and by 2 otherwise, so a 100×80
    /// sprite becomes 200×160 on non-HD.
    /// </summary>
    private void CreateBird(int petType, int subType, int petGrade)
    {
        birdImage.sprite = formManager.GetPetUpgradeIcon(petType, subType, petGrade);
        birdImage.material = formManager.GetMaterial(birdImage.sprite.texture.name);
        birdImage.SetNativeSize();
        RectTransform rect = birdImage.rectTransform;
        float width = rect.rect.width;
        float height = rect.rect.height;
        int nScale = formManager.guiResHD ? HD_SCALE_MULTIPLIER : 2;

        birdImage.rectTransform.sizeDelta = new Vector2(width * nScale, height * nScale);
    }

    /// <summary>
    /// Drops the image and text references before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        backgroundImage = null;
        havingBirdImage = null;
        birdLevelText = null;
        birdImage = null;

        base.Dispose();
    }
}
