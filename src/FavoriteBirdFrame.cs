/*
 * Shows a player's favourite bird icon and level. SetData turns a dotted type string and a grade
 * into an icon key, then loads the sprite and a material looked up by the sprite's texture name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


class FavoriteBirdFrame : GuiFrame
{
    Image birdImage;
    TMPro.TextMeshProUGUI birdLevelText;
    LocalizationManager localizationManager;

    public FavoriteBirdFrame(FormManager formManager, LocalizationManager localizationManager)
        : base(formManager)
    {
        this.localizationManager = localizationManager;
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
            return "FavoriteBirdFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl container = RootControl.Find("birdImage");
        if (container != null)
            birdImage = container.GetComponent<Image>();

        container = RootControl.Find("birdLevelText");
        if (container != null)
            birdLevelText = container.GetComponent<TMPro.TextMeshProUGUI>();
    }

    public void SetData(string petType, int petGrade)
    {
        var petFullType = string.Empty;
        var typeArr = petType.Split('.');
        // Every five grades add one level: grades 0 to 4 give level 1, and grades 5 to 9 give
        // level 2.
        var level = (petGrade / 5) + 1;
        // A type without a dot leaves petFullType unset before the icon lookup.
        if (typeArr.Length > 1)
        {
            // Convert.ToInt32 throws on non-numeric parts and drops leading zeros, so "3.2" with
            // grade 7 becomes "3_2_2".
            var type = Convert.ToInt32(typeArr[0]);
            var subType = Convert.ToInt32(typeArr[1]);
            petFullType = string.Format("{0}_{1}_{2}", type, subType, level);
        }
        birdImage.sprite = formManager.GetItemIcon(petFullType);
        birdImage.material = formManager.GetMaterial(birdImage.sprite.texture.name);
        string levelTxt = localizationManager.Translate("level");
        birdLevelText.text = string.Format(levelTxt + " " + level.ToString());
    }

    public override void Dispose()
    {
        birdLevelText = null;
        birdImage = null;
        base.Dispose();
    }

}
