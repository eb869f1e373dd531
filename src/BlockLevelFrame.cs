/*
 * Shows why a level is locked: a requirement text, a done or undone icon, and an add-friends
 * button. The button's glow can be toggled from outside. A click either sends the user to the
 * FacebookLoginForm or sends invites to all friends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class BlockLevelFrame : GuiFrame
{
    TextMeshProUGUI requirementText;
    Image requirementStateImage;
    Button addFriendsButton;
    FadeSpriteEffect addFriendsButtonGlow;

    public BlockLevelFrame(FormManager formManager) : base(formManager) { }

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
            return  "BlockLevelFrame"; 
        }
    }

    /// <summary>
    /// Each control is kept only if found. The glow effect comes from the button's highlightImage
    /// child and starts hidden.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl control = RootControl.Find("RequirementStateImage");

        if (control != null)
        {
            requirementStateImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("RequirementText");

        if (control != null)
        {
            requirementText = control.GetComponent<TextMeshProUGUI>();
        }

        control = RootControl.Find("AddFriendsButton");

        if (control != null)
        {
            addFriendsButton = control.GetComponent<Button>();
            addFriendsButton.onClick.AddListener(AddFriendsButtonClick);

            GuiControl condition = control.Find("highlightImage");

            if (condition != null)
            {
                addFriendsButtonGlow = condition.GetComponent<FadeSpriteEffect>();
                addFriendsButtonGlow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Plays the click sound. If FB.IsLoggedIn is false, this form is hidden and FacebookLoginForm
    /// is shown; otherwise formManager.SendAllFriendsInvite runs.
    /// </summary>
    void AddFriendsButtonClick()
    {
        formManager.PlaySound("click");
        if (!FB.IsLoggedIn)
        {
            formManager.HideForm(FormType.BlockLevelForm);
            formManager.ShowForm(FormType.FacebookLoginForm);
        }
        else
        {
            formManager.SendAllFriendsInvite();

        }
    }

    /// <summary>
    /// The state icon is "done" or "undone", chosen by isRequirementDone.
    /// </summary>
    public void SetData(string reason, bool isRequirementDone)
    {
        requirementText.text = reason;
        requirementStateImage.sprite = formManager.GetItemIcon(isRequirementDone ? "done" : "undone");
    }

    /// <summary>
    /// Returns early if either the glow or the button is missing. Enabling activates the glow and
    /// restarts its fade with AlphaShow(true, 0.7f, -1) on every call. Disabling only deactivates
    /// it.
    /// </summary>
    public void EnableAddFriendButtonGlow(bool enable)
    {
        if ((addFriendsButtonGlow == null) || (addFriendsButton == null)) return;
        if (enable)
        {
            if (!addFriendsButtonGlow.gameObject.activeSelf)
            {
                addFriendsButtonGlow.gameObject.SetActive(true);
            }

            addFriendsButtonGlow.AlphaShow(true, 0.7f, -1);
        } 
        else
        {
            if (addFriendsButtonGlow.gameObject.activeSelf)
            {
                addFriendsButtonGlow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Removes the button's click listeners and drops the references before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (addFriendsButton != null)
        {
            addFriendsButton.onClick.RemoveAllListeners();
        }

        addFriendsButton = null;
        requirementText = null;
        requirementStateImage = null;

        base.Dispose();
    }
}
