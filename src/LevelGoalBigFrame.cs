/*
 * Displays a large level-goal entry with an icon, a count and an optional caption. Both SetData
 * overloads pick the icon through SetIcon, which maps a few goal types to fixed keys and asks the
 * gem data for the rest. The two-argument form writes the count label, and the three-argument form
 * writes the caption instead.
 */
using UnityEngine;
using UnityEngine.UI;


class LevelGoalBigFrame : GuiFrame
{
    TMPro.TextMeshProUGUI countText;
    TMPro.TextMeshProUGUI goalText;
    Image iconImage;

    AppConfig config;
    Match3Manager match3Manager;

    public int Count;
    
    public LevelGoalBigFrame(FormManager formManager, Match3Manager match3Manager, LocalizationManager localizationManager)
        : base(formManager)
    {
        this.match3Manager = match3Manager;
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
            return "GoalBigFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl container;
        container = RootControl.Find("Icon");
        if (container != null)
            iconImage = container.GetComponent<Image>();
        container = RootControl.Find("Count");
        if (container != null)
        {
            countText = container.GetComponent<TMPro.TextMeshProUGUI>();
            // An outline with a 2, -2 offset is added to the count text at runtime.
            Outline outline = countText.gameObject.AddComponent<Outline>();
            if (outline != null)
            {
                outline.effectDistance = new Vector2(2f, -2f);
            }
        }
        container = RootControl.Find("GoalText");
        if (container != null)
            goalText = container.GetComponent<TMPro.TextMeshProUGUI>();
    }

    void ResetData()
    {
        if (iconImage != null)
            iconImage.sprite = null;
        if (countText != null)
            countText.text = string.Empty;
    }

    public void SetData(int type, int count)
    {
        // With no FormManager no icon can be loaded, so nothing is set; the three-argument
        // overload has no such check.
        if(formManager == null)
        {
            return;
        }
        
        SetIcon(type);

        SetCount(count);
    }

    public void SetData(int type, int count, string text)
    {
        SetIcon(type);
        this.Count = count;
        if (goalText != null)
            goalText.text = string.Format(" - {0} {1}", localizationManager.Translate(text), count);
    }

    void SetIcon(int type)
    {
        // Built on every call, but used only when the type has no fixed key below.
        int[] vector = new int[] { type, 1 /* normal gem*/, 0 };

        if (iconImage != null)
        {
            string uniq;
            // Types 0, 8, 9 and 10 use fixed icon keys; any other type is resolved through the gem
            // data.
            if (type == 0)
                uniq = "boss_03";
            else if (type == 8)
                uniq = "x_bomb_up";
            else
                if (type == 10)
                uniq = "ice_0";
            else if (type == 9)
                uniq = "bonus_03";
            else
                uniq = match3Manager.gemData.getItemFullUniq(vector,false);
            iconImage.sprite = formManager.GetItemIcon(uniq);

        }
    }

    void SetCount(int count )
    {
        this.Count = count;
        if (countText != null)
        {
            countText.text = count.ToString();
        }
    }
    public override void Dispose()
    {
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        countText = null;
        iconImage = null;
        config = null;

        base.Dispose();
    }
}
