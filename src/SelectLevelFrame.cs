/*
 * Builds the lobby tile for one level. InitFormControls finds the button, the state images, the
 * label, the quest icon and the friend panel by name in the frame's controls. SetData shows the
 * one image that matches the level's state, along with the level's 1-based number. Clicks come in
 * through the button's onClick and go out as OnLevelButtonClick with the level id and state,
 * except for plainly locked levels. The highlight is a FadeSpriteEffect that pulses without end
 * while enabled, and Dispose removes listeners, disposes the effects and friend frames and
 * detaches the root before the base cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

class SelectLevelFrame : GuiFrame
{
    /// <summary>
    /// Receives the 0-based level id and the state of the clicked tile.
    /// </summary>
    public delegate void LevelClickHandler(int levelId, LevelFrameState state);
    public event LevelClickHandler OnLevelButtonClick;

    public int LevelId { get; private set; }

    private Button levelButton;

    private GuiControl completeImage;
    private GuiControl newLevelImage;
    private GuiControl lockedImage;
    private GuiControl friendLockImage;


    private TextMeshProUGUI levelText;
    private GridLayoutGroup friendPanel;
    private Image questImage;

    private AppConfig config;
    private ScaleControlEffect scaleEffect;
    private FadeSpriteEffect highlightFadeEffect;

    /// <summary>
    /// Friend frames created by SetFriendData; the tile disposes them in its own Dispose.
    /// </summary>
    private List<FriendFrame> friendOnLevel = new List<FriendFrame>();

    private LevelFrameState State;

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
            return "SelectLevelFrame";
        }
    }

    public SelectLevelFrame(FormManager formManager, LocalizationManager localizationManager,  AppConfig config) : base(formManager)
    {
        this.localizationManager = localizationManager;
        this.config = config;
    }

    protected override void InitFormControls()
    {
        var button = RootControl.Find("LevelButton");
        if (button != null)
        {
            levelButton = button.GetComponent<Button>();
            if (levelButton != null)
            {
                // This is the class's own OnMouseUp method, wired to the button's click, not the
                // Unity mouse message.
                levelButton.onClick.AddListener(OnMouseUp);
            }
            // These are searched under the button only; SetData expects all four to exist.
            completeImage = button.Find("completeImage");
            newLevelImage = button.Find("newLevelImage");
            lockedImage = button.Find("lockedImage");
            friendLockImage = button.Find("friendLockImage");

            var hightlight = button.Find("highlightImage");
            if(hightlight!=null)
            {
                highlightFadeEffect = hightlight.GetComponent<FadeSpriteEffect>();
                // Runs the highlight setup once and then hides it; while the object is inactive
                // its GuiControl gets no Update, so the pulse is frozen until
                // EnableHighlight(true) activates it again.
                EnableHighlight(true);
                highlightFadeEffect.gameObject.SetActive(false);
            }    
            
            // The quest icon is searched in the whole frame and stays hidden until SetQuestImage
            // gives it a sprite.
            var quest = RootControl.Find("questImage");
            if (quest != null)
            {
                questImage = quest.GetComponent<Image>();
                questImage.gameObject.SetActive(false);
            }
            // Taken from the button's GameObject; it may be null, and Dispose checks for that.
            scaleEffect = levelButton.GetComponent<ScaleControlEffect>();
        }

        var textGui = RootControl.Find("LevelText");
        if (textGui != null)
        {
            levelText = textGui.GetComponent<TextMeshProUGUI>();
        }
        var panel = RootControl.Find("FriendFramePanel");
        if (panel != null)
        {
            friendPanel = panel.GetComponent<GridLayoutGroup>();
        }
    }

    private void ResetData()
    {
        levelText.text = string.Empty;
    }

    /// <summary>
    /// Adds one FriendFrame per entry to the grid panel; a second call appends frames instead of
    /// replacing them.
    /// </summary>
    public void SetFriendData(List<FriendData> friendList)
    {
        for (int i = 0; i < friendList.Count; i++)
        {
            FriendFrame frame = new FriendFrame(formManager);
            frame.SetItemFrame(friendPanel.transform);
            frame.SetData(friendList[i]);
            friendOnLevel.Add(frame);
            frame.Enable();
        }
    }

    public void SetData(int levelId, LevelFrameState state)
    {
        if (formManager == null)
        {
            return;
        }

        State = state;

        // For the four handled states exactly one image ends up active; any other value leaves the
        // images as they were.
        switch (State)
        {
            case LevelFrameState.NewLevel:
                completeImage.gameObject.SetActive(false);
                newLevelImage.gameObject.SetActive(true);
                lockedImage.gameObject.SetActive(false);
                friendLockImage.gameObject.SetActive(false);
                break;
            case LevelFrameState.CompleteLevel:
                completeImage.gameObject.SetActive(true);
                newLevelImage.gameObject.SetActive(false);
                lockedImage.gameObject.SetActive(false);
                friendLockImage.gameObject.SetActive(false);
                break;
            case LevelFrameState.LockedLevel:
                completeImage.gameObject.SetActive(false);
                newLevelImage.gameObject.SetActive(false);
                lockedImage.gameObject.SetActive(true);
                friendLockImage.gameObject.SetActive(false);
                break;
            case LevelFrameState.FriendLockLevel:
                completeImage.gameObject.SetActive(false);
                newLevelImage.gameObject.SetActive(false);
                lockedImage.gameObject.SetActive(false);
                friendLockImage.gameObject.SetActive(true);
                break;
        }

        if (levelText != null)
        {
            // LevelId is stored only when the label exists, so clicks report the id only in that
            // case.
            LevelId = levelId;

            if (State == LevelFrameState.NewLevel || State == LevelFrameState.CompleteLevel)
            {
                // Displayed 1-based, so levelId 0 shows "1"; locked and friend-locked tiles show
                // no number.
                levelText.text = (levelId + 1).ToString();
            }
            else
            {
                levelText.text = string.Empty;
            }
        }

        if(questImage!=null)
        {
            // Hides the quest icon unless SetQuestImage has already given it a sprite.
            if (questImage.sprite == null)
            {
                questImage.gameObject.SetActive(false);
            }
        }
    }

    private void OnMouseUp()
    {
        // Only LockedLevel is blocked; clicks on FriendLockLevel tiles still reach listeners,
        // which receive the state.
        if (State == LevelFrameState.LockedLevel)
        {
            return;
        }

        if (OnLevelButtonClick != null)
        {
            OnLevelButtonClick(LevelId, State);
        }
    }

    /// <summary>
    /// Requires a highlightImage child. Enabling restarts the pulse from transparent with 0.7 s
    /// legs; disabling only hides it.
    /// </summary>
    public void EnableHighlight(bool enable)
    {
        if(enable)
        {
            if (!highlightFadeEffect.gameObject.activeSelf)
            {
                highlightFadeEffect.gameObject.SetActive(true);
            }                

            highlightFadeEffect.AlphaShow(true, 0.7f, -1);
        }
        else
        {
            if (highlightFadeEffect.gameObject.activeSelf)
            {
                highlightFadeEffect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the icon for the given item key; the material is looked up by the sprite's texture
    /// name.
    /// </summary>
    public void SetQuestImage(string uniq)
    {
        if (questImage != null)
        {
            questImage.gameObject.SetActive(true);
            questImage.sprite = formManager.GetItemIcon(uniq);

            if (questImage.sprite != null)
            {
                questImage.material = formManager.GetMaterial(questImage.sprite.texture.name);
            }
        }
    }

    public override void Dispose()
    {
        // Hides the root and unparents it before the rest of the cleanup.
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        if(levelButton!=null)
        {
            levelButton.onClick.RemoveAllListeners();
        }

        if(scaleEffect!=null)
        {
            scaleEffect.Dispose();
        }

        if(highlightFadeEffect!=null)
        {
            highlightFadeEffect.Dispose();
        }

        if (friendOnLevel != null)
        {
            for (int i = 0; i < friendOnLevel.Count; i++)
            {
                friendOnLevel[i].Dispose();
            }
        }
        // Set to null so that a second Dispose skips the loop.
        friendOnLevel = null;

        completeImage = null;
        newLevelImage = null;
        lockedImage = null;
        friendLockImage = null;
        levelButton = null;
        levelText = null;
        config = null;
        base.Dispose();
    }

}
