/*
 * Shows a friend's profile popup in the lobby, placed near a given point. The popup holds the
 * friend's name, level, days since last login, avatar and a grid of favourite pets. Init finds the
 * child controls once and caches them. SetData then fills them from a FriendData and calls
 * AddFavoriteBirdFrame and SetContentPosition in that order. Favourite-pet frames stay in
 * favoriteBirdList between calls and are reused, and surplus frames are disabled, not destroyed.
 * The close button runs OnBackButton, which hides the form through the form manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal class FriendInfoForm : GuiForm
{
    /// <summary>
    /// Pet state value that marks a favourite; AddFavoriteBirdFrame shows only pets whose state
    /// equals it.
    /// </summary>
    private const int FAVORITE_PETS = 1;
    /// <summary>
    /// Halves sizes and screen limits in SetContentPosition, turning full widths and heights into
    /// half-extents.
    /// </summary>
    private const float HALF_MULTIPLIER = 0.5f;

    private TextMeshProUGUI friendNameText;
    private TextMeshProUGUI levelText;
    private TextMeshProUGUI missingDayText;
    private Image friendAvatar;
    private UrlImageLoader avatarLoader;
    private Button closeButton;

    private RectTransform content;
    private GridLayoutGroup favoriteBirdPanel;
    /// <summary>
    /// Pool of frames reused across SetData calls; it grows to the largest favourite count seen and
    /// is only emptied in Dispose.
    /// </summary>
    private List<FavoriteBirdFrame> favoriteBirdList = new List<FavoriteBirdFrame>();
    
    private AppConfig config;
    private FadeSpriteEffect rootFadeEffect;
    private ScaleControlEffect contentScaleEffect;
    private GuiControl ContentPanel;

    /// <summary>
    /// The base receives null for its second argument; the localization manager is stored in the
    /// base's localizationManager here for Translate calls.
    /// </summary>
    public FriendInfoForm(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData, AppConfig config)
        : base(formManager, null, playerData)
    {
        this.localizationManager = localizationManager;
        this.config = config;
    }
    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }
    public override FormType Type
    {
        get { return FormType.FriendFormInfo; }
    }
    public override String PrefabName
    {
        get { return "FriendInfoForm"; }
    }
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Without Root and RootControl there is nothing to search, so every control field stays
        // null.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }
    /// <summary>
    /// Each lookup is optional and leaves its field null when the child is missing. SetData uses
    /// the name, level and days-away texts and the avatar loader without checks, so the prefab must
    /// provide those children.
    /// </summary>
    public void InitControls()
    {
        GuiControl guiControl;
        guiControl = RootControl.Find("friendNameText");
        if (guiControl != null)
        {
            friendNameText = guiControl.GetComponent<TextMeshProUGUI>();
        }

        guiControl = RootControl.Find("levelText");
        if (guiControl != null)
        {
            levelText = guiControl.GetComponent<TextMeshProUGUI>();
        }

        guiControl = RootControl.Find("MissingDayText");
        if (guiControl != null)
        {
            missingDayText = guiControl.GetComponent<TextMeshProUGUI>();
        }

        guiControl = RootControl.Find("friendAvatar");
        if (guiControl != null)
        {
            avatarLoader = guiControl.GetComponent<UrlImageLoader>();
        }

        guiControl = RootControl.Find("CloseButton");
        if (guiControl != null)
        {
            closeButton = guiControl.GetComponent<Button>();
            closeButton.onClick.AddListener(OnBackButton);
        }

        guiControl = RootControl.Find("FavoriteBirdPanel");
        if (guiControl != null)
        {
            favoriteBirdPanel = guiControl.GetComponent<GridLayoutGroup>();
        }

        // The same "Content" child is read twice: here as a RectTransform for positioning and
        // below as a GuiControl for the scale animation.
        guiControl = RootControl.Find("Content");
        if (guiControl != null)
        {
            content = guiControl.GetComponent<RectTransform>();
        }

        rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        ContentPanel = RootControl.Find("Content");
        if (ContentPanel != null)
        {
            contentScaleEffect = ContentPanel.GetComponent<ScaleControlEffect>();
        }
    }
    /// <summary>
    /// Fills every field from data, then positions the panel relative to pos. A friend with no user
    /// record gets an empty level line and no favourite pets.
    /// </summary>
    public void SetData(FriendData data, Vector3 pos)
    {
        friendNameText.text = data.Name;

        // The translated string is a format pattern whose first placeholder receives the level
        // number.
        String text = localizationManager.Translate("level_count");
        levelText.text = data.user != null ? String.Format(text, data.user.levelCurrent.ToString()) : String.Empty;

        text = localizationManager.Translate("missing_day");
        // lastLogin is in epoch seconds (as GetOnlineFriendsCount reads it); the line shows whole
        // days since then. A lastLogin of zero hides the days-away line instead of showing "0".
        if (data.lastLogin != 0)
        {
            missingDayText.gameObject.SetActive(true);
            missingDayText.text = String.Format(text, ((CommonConvertUtils.GetEpochTimeSec() - data.lastLogin) / 86400).ToString());
        }
        else
        {
            missingDayText.gameObject.SetActive(false);
        }

        if (data != null)
        {
            avatarLoader.Url = data.AvatarUrl;
        }

        AddFavoriteBirdFrame(data);
        SetContentPosition(pos);
    }
    private void AddFavoriteBirdFrame(FriendData data)
    {
        int count = 0;
        // This if has no braces and guards only the foreach. With no user, count stays zero and
        // the loop below disables every pooled frame.
        if (data.user != null)
        foreach (PetServerData petData in data.user.pets.Values)
        {
            if (petData.state == FAVORITE_PETS)
            {
                // Refills the count-th pooled frame when one exists, otherwise creates one under
                // the grid panel. For example, with three pooled frames and one favourite, frame 0
                // is refilled and frames 1 and 2 are disabled below.
                if (count < favoriteBirdList.Count)
                {
                    favoriteBirdList[count].SetData(petData.type, petData.currentLevel);
                    favoriteBirdList[count].Enable();
                }
                else
                {
                    FavoriteBirdFrame frame = new FavoriteBirdFrame(formManager, this.localizationManager);
                    frame.SetItemFrame(favoriteBirdPanel.transform);
                    frame.SetData(petData.type, petData.currentLevel);

                    favoriteBirdList.Add(frame);
                    frame.Enable();
                }

                count += 1;
            }
        }
    
        for(int i=count; i<favoriteBirdList.Count;i++)
        {
            favoriteBirdList[i].Disable();
        }
    }

    /// <summary>
    /// Places content offset from pos by half its size. It then pushes the panel back inside the
    /// right and top limits, which are half of config.MaxWidth and config.MaxHeight; the left and
    /// bottom edges are not checked.
    /// </summary>
    private void SetContentPosition(Vector3 pos)
    {
        if (content != null)
        {
            // min is pos shifted by half the size, and max adds another half, so max is pos plus
            // the full size. For example, pos.x 400 with width 300 gives min.x 550 and max.x 700.
            Vector3 min = pos + new Vector3(content.sizeDelta.x * HALF_MULTIPLIER, content.sizeDelta.y * HALF_MULTIPLIER, 0);
            Vector3 max = min + new Vector3(content.sizeDelta.x * HALF_MULTIPLIER, content.sizeDelta.y * HALF_MULTIPLIER, 0);
            bool needCorrection = false;

            var maxWidth = config.MaxWidth * HALF_MULTIPLIER;
            var maxHeight = config.MaxHeight * HALF_MULTIPLIER;

            // Continuing the example with MaxWidth 1200, the limit is 600, delta is -100 and x
            // becomes 450.
            if (max.x > maxWidth)
            {
                float delta = maxWidth - max.x;
                if (delta < 0)
                {
                    content.transform.localPosition = new Vector3(min.x + delta, min.y, 0);
                    needCorrection = true;
                }
            }
            
            if (max.y > maxHeight)
            {
                float delta = maxHeight - max.y;
                if (delta < 0)
                {
                    // Keeps any x already corrected above, so overflow on both axes moves the
                    // panel left and down together.
                    content.transform.localPosition = new Vector3(needCorrection ? content.transform.localPosition.x : min.x, min.y + delta, 0);
                    needCorrection = true;
                }
            }
            
            // Only when neither edge overflowed is the panel put at the uncorrected min.
            if (!needCorrection)
            {
                content.transform.localPosition = min;
            }
        }
    }

    public override void OnBackButton()
    {
        formManager.HideForm(this.Type);
    }

    public override void PlayShowAnimation()
    {
        if (rootFadeEffect != null)
        {
        }
        if (contentScaleEffect != null)
        {
            // Setting zero scale first makes the scale effect grow the content from nothing rather
            // than from its current size.
            ContentPanel.transform.localScale = Vector3.zero;
            contentScaleEffect.PlayFormShowAnimation();
        }
    }

    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null)
        {
        }
        if (contentScaleEffect != null)
        {
            // Stops any running show animation and puts the content back at full scale.
            contentScaleEffect.Stop();
            ContentPanel.transform.localScale = Vector3.one;
        }
    }

    public override void Dispose()
    {
        friendNameText= null;
        levelText= null;
        missingDayText= null;
        friendAvatar= null;
        avatarLoader= null;
        closeButton= null;
        content= null;
        favoriteBirdPanel= null;
        // Pooled frames are disabled and dropped from the list, not disposed, before the base form
        // is disposed.
        if (favoriteBirdList != null)
        {
            for (int i = 0; i < favoriteBirdList.Count; i++)
            {
                favoriteBirdList[i].Disable();
            }
            favoriteBirdList.Clear();
        }
        base.Dispose();
    }
}
