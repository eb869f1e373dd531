/*
 * Shows one friend slot in the lobby, or an invite slot when no friend is set. SetData stores the
 * friend, updates the avatar, rating and level, and records the frame's screen position. A click
 * then opens the friend info form at that stored position, or sends invites to all friends when
 * the slot is empty.
 */
using UnityEngine;
using UnityEngine.UI;


class FriendFrame : GuiFrame
{
    Image friendImage;
    Image crossImage;
    Button addFriend;
    TMPro.TextMeshProUGUI friendRating;
    TMPro.TextMeshProUGUI friendLevel;
    UrlImageLoader avatarLoader;

    Vector3 framePosition = new Vector3();

    public FriendFrame(FormManager formManager) : base(formManager)
    {
        FriendData = null;
    }

    public FriendData FriendData { get; private set; }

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
            return "FriendFrame";
        }
    }

    protected override void InitFormControls()
    {
        GuiControl container = RootControl.Find("CrossImage");
        if (container != null)
            crossImage = container.GetComponent<Image>();

        var friendImageCont = RootControl.Find("FriendImage");
        friendImage = friendImageCont.GetComponent<Image>();
        avatarLoader = friendImageCont.GetComponent<UrlImageLoader>();

        addFriend = RootControl.Find("AddFriend").GetComponent<Button>();
        addFriend.onClick.AddListener(OnAddFriendButtonClick);

        friendRating = RootControl.Find("FriendRating").GetComponent<TMPro.TextMeshProUGUI>();
        friendLevel = RootControl.Find("FriendLevel").GetComponent<TMPro.TextMeshProUGUI>();
    }

    public void SetData(FriendData data)
    {
        FriendData = data;

        friendImage.gameObject.SetActive(!(FriendData == null));
        
        // The screen position is taken now through the UI camera and reused on click, so a frame
        // moved later still opens the info form at this point.
        framePosition = Utils.GetScreenPosition(RootControl.transform, Utils3D.FindUiCamera().transform);

        friendRating.text = FriendData != null ? FriendData.Rating.ToString() : string.Empty;
        // The level needs both the friend and its user record; otherwise the label is cleared.
        friendLevel.text = FriendData != null && FriendData.user != null ? FriendData.user.levelCurrent.ToString() : string.Empty;
        
        if(FriendData != null)
        {
            avatarLoader.Url = FriendData.AvatarUrl;
            // The cross image is only hidden here; passing null afterwards does not show it again.
            crossImage.gameObject.SetActive(false);
        }
    }

    void OnAddFriendButtonClick()
    {
        if(FriendData != null)
        {
            formManager.ShowFriendInfoForm(FriendData, framePosition);
        }
        else
        {
            formManager.SendAllFriendsInvite();
        }
    }
}
