/*
 * Shows one level goal as an icon with a remaining count that turns into a completion mark at
 * zero. SetData picks the icon from the goal type and then passes the count to SetCount. Because
 * SetCount is public, a caller can use it alone to update progress, and Count and IsComplete can
 * be read back.
 */
using UnityEngine;
using UnityEngine.UI;


class LevelGoalFrame : GuiFrame
{
    TMPro.TextMeshProUGUI countText;
    Image iconImage;
    GuiControl completeImage;
    ScaleControlEffect scaleEffect;

    AppConfig config;
    Match3Manager match3Manager;

    public int Count;
    public bool IsComplete;
    
    public LevelGoalFrame(FormManager formManager, Match3Manager match3Manager, AppConfig config)
        : base(formManager)
    {
        this.match3Manager = match3Manager;
        this.config = config;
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
            return "GoalFrame";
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
            // An outline with a 2, -2 offset is added to the count text.
            Outline outline = countText.gameObject.AddComponent<Outline>();
            if (outline != null)
            {
                outline.effectDistance = new Vector2(2f, -2f);               
            }
        }

        completeImage = RootControl.Find("CompleteImage");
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
        // With no FormManager the call returns before SetCount, so Count and IsComplete keep their
        // old values.
        if(formManager == null)
        {
            return;
        }
        
        int[] vector = new int[] { type, 1 /* normal gem*/, 0 };

        if (iconImage != null)
        {
            string uniq;
            // Types 0, 8, 9 and 10 map to fixed icon keys; other types ask the gem data using the
            // vector above.
            if (type == 0)
                uniq = "boss_03";
            else if (type == 8)
                uniq = "x_bomb_up";
            else
                if (type == 10)
                uniq = "ice_0";
            else
                if (type == 9)
                    uniq = "bonus_03";
                else
                    uniq = match3Manager.gemData.getItemFullUniq(vector,false);
            iconImage.sprite = formManager.GetItemIcon(uniq);

        }

        SetCount(count);
        
    }

    public void SetCount( int count )
    {
        this.Count = count;
        // Only exactly zero counts as complete. A count of 3 shows "3" with the mark hidden; 0
        // hides the number and shows the mark; a negative count is shown as a number.
        IsComplete = (count == 0);
        if (countText != null)
        {
            countText.text = IsComplete ? string.Empty : count.ToString();
        }
        if (completeImage != null)
        {
            completeImage.gameObject.SetActive(IsComplete);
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
        completeImage = null;
        scaleEffect = null;
        config = null;

        base.Dispose();
    }
}
