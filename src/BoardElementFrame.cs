/*
 * Shows one match-3 board piece on a UI frame and animates it. Assigning Data draws the main icon,
 * overlay, wall, back, freeze and count parts from the element's type array. Assigning null clears
 * those parts and resets all motion state. Most motion starters attach a per-frame handler to
 * RootControl.OnUpdate that drives a state machine kept in MoveState, with flyTargetPos and
 * stateWaitTime as shared state; the handlers launch move, scale and fade effects, whose finish
 * callbacks (onMoveFinish, onFadeFinish) advance MoveState, and most paths then detach the handler
 * and stop at Finish. InitFormControls must run first, since it finds the child controls and hooks
 * those callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This frame is used to display game pieces such as gemstones and candies
/// </summary>
internal class BoardElementFrame : GuiFrame
{
    #region fields

    /// <summary>
    /// Main piece sprite; SetWallIcon and SetTextWithoutImage hide it, and EnableGem toggles it.
    /// </summary>
    private Image iconImage = null;
    /// <summary>
    /// Drawn only for types whose icon-type entry is OVERLAY; it is a SpriteRenderer, so
    /// TutorialHack can change its sortingOrder.
    /// </summary>
    private SpriteRenderer overlayIconImage = null;

    private Image topWallImage = null;
    private Image leftWallImage = null;
    private Image freezeImage = null;
    private Text countText = null;
    private GuiControl iconGui;

    /// <summary>
    /// The three effects are taken from RootControl in InitFormControls; their finish events are
    /// the signals that advance MoveState.
    /// </summary>
    private FadeSpriteEffect fadeEffect = null;
    private MoveControlEffect moveEffect = null;
    private ScaleControlEffect scaleEffect = null;
    private AudioSource audioSource = null;
    public LinkElementFrame LinkEffect = null;
    /// <summary>
    /// Absolute Time.time deadline used by the timed states (FlyUpReady, WaitHighlight,
    /// FlyToBossWait, BossWaitHit, JumpStart, JumpReady); ResetData sets it back to 0.
    /// </summary>
    private float stateWaitTime = 0f;
    /// <summary>
    /// Local position Enable returns the frame to; captured from the prefab in InitFormControls and
    /// replaced by SetScreenPosition.
    /// </summary>
    private Vector3 origPosition;
    /// <summary>
    /// Chosen in FlyToBoss and read when the boss flight arrives: true makes the piece bounce away
    /// instead of hitting.
    /// </summary>
    private bool bossShield = false;
    private AppConfig config;

    

   

    public const uint LIGHT_GREEN_COLOR_BG = 0xFFFFFFFF; //Color.white
    public const uint DARK_GREEN_COLOR_BG = 0xDCFBDC;

    public const uint LIGHT_BLUE_COLOR_BG = 0xFFFFFFFF; //Color.white
    public const uint DARK_BLUE_COLOR_BG = 0xFFFFFFFF; //Color.white

    public const uint LIGHT_BROWN_COLOR_BG = 0xFFFFFFFF; //Color.white
    public const uint DARK_BROWN_COLOR_BG = 0xFFFFFFFF; //Color.white

    private Vector3 FRAME_BIG_SCALE_1_5 = new Vector3(1.5f, 1.5f, 1);
    private Vector3 FRAME_BIG_SCALE_1_2 = new Vector3(1.2f, 1.2f, 1);
    private Vector3 FRAME_SMALL_SCALE = new Vector3(0.3f, 0.3f, 1);
    /// <summary>
    /// Disable parks the frame at this local position rather than deactivating it; Enable moves it
    /// back to origPosition.
    /// </summary>
    private Vector3 HIDE_POSITION = new Vector3(3000, 3000, 0);

    /// <summary>
    /// Animation durations in seconds; those added to Time.time form deadlines, the rest are handed
    /// to the move, scale and fade effects.
    /// </summary>
    private const float ELEMENT_FLY_UP_TIME = 0.1f;
    private const float PRIZE_ELEMENT_FLY_UP_TIME = 0.5f;
    private const float PRIZE_ELEMENT_FLY_AWAY_TIME = 0.5f;
    private const float ELEMENT_FLY_UP_AND_HIDE_TIME = 0.07f;
    private const float ELEMENT_FLY_TO_PET_TIME = 0.2f;
    private const float ELEMENT_FLY_TO_BOSS_WAIT_TIME = 0.2f;
    private const float ELEMENT_ALPHA_SHOW_TIME = 0.15f;
    private const float WAIT_HIGHLIGHT_TIME = 0.14f;
    private const float ELEMENT_FALL_DOWN_TIME = 0.084f;
    private const float ELEMENT_FLY_TO_BOARD_TIME = 0.4f;

    /// <summary>
    /// Raised with Data.Row and Data.Col after the last fall waypoint is reached, and only when
    /// Data is set.
    /// </summary>
    public event FallDownHandler OnFallDownFinish;
    public delegate void FallDownHandler(int row, int col);

    /// <summary>
    /// Raised when a shielded boss flight arrives, just as the piece turns to fly away.
    /// </summary>
    public event EventHandler OnFlyAwayFromShield;

    /// <summary>
    /// Raised when a MoveToPostion move or a FlyUpAward flight completes.
    /// </summary>
    public event EventHandler OnFrameMoveFinish;

    /// <summary>
    /// Waypoints for the current motion. FlyToPet, FlyToBoss, FallDown, FlyToBoard and MoveToPoitns
    /// keep the caller's list itself, so FallDown's RemoveAt and the Clear in ResetData or
    /// StopMovePoints change that caller's list too.
    /// </summary>
    private List<Vector3> flyTargetPos = new List<Vector3>();
    #endregion

    #region properties

    private BoardElementData data = null;
    /// <summary>
    /// Setting a value stores it and redraws through SetData. Setting null clears the visuals and
    /// resets MoveState, stateWaitTime and flyTargetPos. Apart from StopMovePoints, this is the
    /// only way to bring a finished frame back to None for a new animation.
    /// </summary>
    public BoardElementData Data
    {
        get
        {
            return data;
        }
        set
        {
            if (value == null)
            {
                data = null;
                ResetData();
            }
            else
            {
                data = value;
                SetData(value);
            }
        }
    }

    private Match3Manager match3Manager;

    private bool isFalling;
    /// <summary>
    /// Set only by callers; cleared on every completed fall step in onMoveFinish.
    /// </summary>
    public bool IsFalling
    {
        get
        {
            return isFalling;
        }
        set
        {
            isFalling = value;
        }
    }

    private bool isShield;
    /// <summary>
    /// Read by SetData to draw the shield sprite instead of the normal icon, so it must be set
    /// before Data is assigned.
    /// </summary>
    public bool IsShield
    {
        get
        {
            return isShield;
        }
        set
        {
            isShield = value;
        }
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
            return "BoardElementFrame";
        }
    }

    /// <summary>
    /// State machine shared by all motion paths. None is idle, and most starters attach their
    /// handler only from None; Finish is where completed paths stop.
    /// </summary>
    public ElementMoveState MoveState = ElementMoveState.None;
    #endregion

    #region constructor
    /// <summary>
    /// Keeps the managers used for sprite lookup and screen scaling; the child controls are found
    /// later in InitFormControls.
    /// </summary>
    public BoardElementFrame(FormManager formManager, Match3Manager match3Manager, AppConfig config)
        : base(formManager)
    {
        this.match3Manager = match3Manager;
        this.config = config;
    }
    #endregion

    #region methods

    

    /// <summary>
    /// Looks up the optional child controls by name, leaving the field null for any that are
    /// absent. It hides the overlay, wall, freeze and count parts, so only the main icon can start
    /// visible.
    /// </summary>
    protected override void InitFormControls()
    {
        iconGui = RootControl.Find("Icon");
        if (iconGui != null)
            iconImage = iconGui.GetComponent<Image>();
        GuiControl overlayIconControl = RootControl.Find("OverlayIcon");
        if (overlayIconControl != null)
        {
            overlayIconImage = overlayIconControl.GetComponent<SpriteRenderer>();
            overlayIconImage.gameObject.SetActive(false);
        }
        GuiControl topWallControl = RootControl.Find("IconWallTop");
        if (topWallControl != null)
        {
            topWallImage = topWallControl.GetComponent<Image>();
            topWallImage.gameObject.SetActive(false);
        }
        GuiControl leftWallControl = RootControl.Find("IconWallLeft");
        if (leftWallControl != null)
        {
            leftWallImage = leftWallControl.GetComponent<Image>();
            leftWallImage.gameObject.SetActive(false);
        }
        GuiControl freezeControl = RootControl.Find("FreezeIcon");
        if (freezeControl != null)
        {
            freezeImage = freezeControl.GetComponent<Image>();
            freezeImage.gameObject.SetActive(false);
        }
        GuiControl countControl = RootControl.Find("CountText");
        if (countControl != null)
        {
            countText = countControl.GetComponent<Text>();
            countText.gameObject.SetActive(false);
        }
        // These subscriptions are the only link from effect completion back into the state
        // machines; Dispose removes them.
        fadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        if (fadeEffect != null)
        {
            fadeEffect.OnFadeFinish += onFadeFinish;
        }
        moveEffect = RootControl.GetComponent<MoveControlEffect>();
        if (moveEffect != null)
        {
            moveEffect.OnMoveFinish += onMoveFinish;
        }

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
        if (scaleEffect != null)
        {
            scaleEffect.OnScaleFinish += onScaleFinish;
        }

        audioSource = RootControl.GetComponent<AudioSource>();
        // Captured once here as the position Enable restores until SetScreenPosition replaces it.
        origPosition = RootControl.transform.localPosition;
    }

    /// <summary>
    /// Clears the main icon and overlay sprites and hides the overlay, icon, freeze and count
    /// parts. It also resets the effects and motion state. The wall images are left as they are.
    /// </summary>
    private void ResetData()
    {
        if (overlayIconImage != null)
        {
            overlayIconImage.sprite = null;
            overlayIconImage.gameObject.SetActive(false);
        }
        if (freezeImage != null)
        {
            freezeImage.gameObject.SetActive(false);
        }

        if (iconImage != null)
        {
            iconImage.sprite = null;
            EnableGem(false);
        }

        if (countText != null)
        {
            countText.text = string.Empty;
            countText.gameObject.SetActive(false);
        }

        if (fadeEffect != null)
        {
            fadeEffect.Reset();
        }
        if (moveEffect != null)
        {
            moveEffect.Reset();
        }
        if (scaleEffect != null)
        {
            scaleEffect.Reset();
        }
        MoveState = ElementMoveState.None;
        stateWaitTime = 0;
        // flyTargetPos may be a caller's list, so this empties that list as well.
        flyTargetPos.Clear();
    }

    private void SetData(BoardElementData data)
    {
        // Without the managers or gem data, the data is kept but nothing is drawn and
        // OldElementType is not snapshotted.
        if (formManager == null || match3Manager == null || match3Manager.gemData == null)
        {
            return;
        }

        if (fadeEffect != null)
        {
            // Restores full opacity, since the fade and fly paths leave alpha at 0.
            fadeEffect.SetAlpha(1);
        }
        // The count text is only switched on here; with Count 0 it keeps whatever state it had.
        if (countText != null && Data.Count > 0)
        {
            countText.text = Data.Count.ToString();
            countText.gameObject.SetActive(true);
        }
        // Drawing order matters. The icon is drawn first, then the walls, which hide the main
        // icon. Next comes the back sprite, which replaces the icon sprite and hides the overlay
        // and walls. Freeze is drawn last.
        if (IsShield)
        {
            SetShieldIcon(data.ElementType);
        }
        else
        {
            SetIcon(data.ElementType);
        }

        if (data.LeftWall != 0 || data.TopWall != 0)
        {
            SetWallIcon();
        }

        if (Data.ElementType[(int)ElementDataIndexes.HIT_VALUE_INDEX] == (int)GameItemType.BACK_ELEMENT)
        {
            SetBackIcon();
        }

        SetFreezeIcon();

        // Snapshots the committed type into OldElementType; RestoreIcon reverts previews to this
        // copy.
        Data.ElementType.CopyTo(Data.OldElementType, 0);

        //boss spawn icon will not be played until boss appear
        if (audioSource != null)
        {
            audioSource.enabled = Data.ElementType[0] != (int)GameItemType.BOSS_SPAWN;
        }
    }

    /// <summary>
    /// Needs Data to be set, since it writes data.Interactable. Entry 0 equal to BOSS_SPAWN makes
    /// the piece non-interactable. The main sprite comes from getItemFullUniq with the highlight
    /// flag off.
    /// </summary>
    public void SetIcon(int[] elementType)
    {
        data.Interactable = elementType[0] != (int)GameItemType.BOSS_SPAWN;

        if (iconImage != null)
        {
            iconImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(elementType, false));
            // EnableGem(true) also re-evaluates the freeze icon from Data.
            EnableGem(true);
        }

        if (overlayIconImage != null)
        {
            // The overlay is shown only when the icon-type entry is OVERLAY and the hit-value
            // entry is not BOSS_SPAWN; otherwise its sprite is cleared and it is hidden.
            if (elementType[(int)ElementDataIndexes.ICON_TYPE_INDEX] != (int)GemViewType.OVERLAY || elementType[(int)ElementDataIndexes.HIT_VALUE_INDEX] == (int)GameItemType.BOSS_SPAWN)
            {
                overlayIconImage.sprite = null;
                if (overlayIconImage.gameObject.activeSelf)
                {
                    overlayIconImage.gameObject.SetActive(false);
                }
            }
            else
            {
                overlayIconImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getIconNameByData(elementType));
                if (!overlayIconImage.gameObject.activeSelf)
                {
                    overlayIconImage.gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Previews another type: the array is copied into Data.ElementType in place and IsPreview is
    /// set, while OldElementType keeps the committed type for RestoreIcon or SaveChangedIcon.
    /// Array.CopyTo throws if elementType is longer than Data.ElementType; a shorter one overwrites
    /// only the leading entries.
    /// </summary>
    public void ChangeIcon(int[] elementType)
    {
        if (Data != null)
        {
            elementType.CopyTo(Data.ElementType, 0);
            Data.IsPreview = true;
            // Redraws with SetIcon even when IsShield is set, then reapplies the wall and back
            // sprites in the same way SetData does.
            SetIcon(Data.ElementType);

            if (data.LeftWall != 0 || data.TopWall != 0)
            {
                SetWallIcon();
            }

            if (Data.ElementType[(int)ElementDataIndexes.HIT_VALUE_INDEX] == (int)GameItemType.BACK_ELEMENT)
            {
                SetBackIcon();
            }
        }
    }

    /// <summary>
    /// Reverts a preview by copying OldElementType back; only SetIcon is reapplied, so the wall and
    /// back sprites are not redrawn here. Does nothing when no preview is active.
    /// </summary>
    public void RestoreIcon()
    {
        if (Data != null && Data.IsPreview)
        {
            // Logs the first entry of the previewed and committed types.
            Sos.Debug("Cur  == " + Data.ElementType[0] + 
                "  Orig == " + Data.OldElementType[0]);
            Data.OldElementType.CopyTo(Data.ElementType, 0);
            Data.IsPreview = false;
            SetIcon(Data.ElementType);
        }
    }

    /// <summary>
    /// Makes a preview permanent by copying it into OldElementType, so a later RestoreIcon has
    /// nothing to revert.
    /// </summary>
    public void SaveChangedIcon()
    {
        if (Data != null && Data.IsPreview)
        {
            
            Data.ElementType.CopyTo(Data.OldElementType, 0);
            Data.IsPreview = false;
        }
    }

    /// <summary>
    /// Each wall image shows its sprite when its wall value is non-zero and is hidden otherwise;
    /// showing either wall hides the main icon.
    /// </summary>
    private void SetWallIcon()
    {
        if (Data == null)
        {
            return;
        }

        if (Data.TopWall != 0 && topWallImage != null && formManager != null)
        {
            topWallImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getTopWallUniq(Data));
            topWallImage.gameObject.SetActive(true);
            if (iconImage.gameObject.activeSelf)
            {
                iconImage.gameObject.SetActive(false);
            }
        }
        else
        {
            topWallImage.gameObject.SetActive(false);
        }

        if (Data.LeftWall != 0 && leftWallImage != null && formManager != null)
        {
            leftWallImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getLeftWallUniq(Data));
            leftWallImage.gameObject.SetActive(true);
            if (iconImage.gameObject.activeSelf)
            {
                iconImage.gameObject.SetActive(false);
            }
        }
        else
        {
            leftWallImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces the main icon's sprite with the back sprite and hides the overlay and both walls.
    /// It does not reactivate the main icon, so in SetData an icon hidden by SetWallIcon just
    /// before stays hidden.
    /// </summary>
    private void SetBackIcon()
    {
        if (Data == null)
        {
            return;
        }

        if (iconImage != null)
        {
            iconImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getBackUniq(Data.ElementType));
        }
        if (overlayIconImage != null && overlayIconImage.gameObject.activeSelf)
        {
            overlayIconImage.sprite = null;
            overlayIconImage.gameObject.SetActive(false);
        }
        if (topWallImage != null && topWallImage.gameObject.activeSelf)
        {
            topWallImage.sprite = null;
            topWallImage.gameObject.SetActive(false);
        }
        if (leftWallImage != null && leftWallImage.gameObject.activeSelf)
        {
            leftWallImage.sprite = null;
            leftWallImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the freeze image when Freezed is above 0 or Locked is set, and refreshes its sprite
    /// only when shown. For example, Freezed 2 with Locked false shows it; Freezed 0 with Locked
    /// false hides it.
    /// </summary>
    public void SetFreezeIcon()
    {
        if (Data == null)
        {
            return;
        }

        if (freezeImage != null)
        {
            bool showFreezeIcon = Data.Freezed > 0 || Data.Locked;
            if (showFreezeIcon)
            {
                freezeImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getFreezeNameByData(Data));
            }
            freezeImage.gameObject.SetActive(showFreezeIcon);
        }
    }

    /// <summary>
    /// Draws the shield sprite for the type, makes the piece non-interactable and hides the
    /// overlay; SetData picks this over SetIcon when IsShield is true.
    /// </summary>
    public void SetShieldIcon(int[] elementType)
    {
        if (Data == null)
        {
            return;
        }

        data.Interactable = false;

        if (iconImage != null)
        {
            iconImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getShieldUniq(elementType));
            EnableGem(true);
        }

        if (overlayIconImage != null && overlayIconImage.gameObject.activeSelf)
        {
            overlayIconImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows an arbitrary sprite by its key, with a material looked up by the sprite's texture
    /// name, and hides every other part.
    /// </summary>
    public void SetAnyIcon(string uniq)
    {
        if (iconImage != null)
        {
            iconImage.sprite = formManager.GetItemIcon(uniq);
            iconImage.material = formManager.GetMaterial(iconImage.sprite.texture.name);
            EnableGem(true);
        }

        if (overlayIconImage != null && overlayIconImage.gameObject.activeSelf)
        {
            overlayIconImage.gameObject.SetActive(false);
        }

        // This check runs after EnableGem(true), which may have just shown the freeze image from
        // Data, so the freeze image ends up hidden.
        if (freezeImage != null && freezeImage.gameObject.activeSelf)
        {
            freezeImage.gameObject.SetActive(false);
        }

        if (leftWallImage != null && leftWallImage.gameObject.activeSelf)
        {
            leftWallImage.gameObject.SetActive(false);
        }

        if (topWallImage != null && topWallImage.gameObject.activeSelf)
        {
            topWallImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forwarded to the fade effect; nothing happens without one.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (fadeEffect != null)
        {
            fadeEffect.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// Swaps the main icon for free text in the count label; the freeze image is left as it was.
    /// </summary>
    public void SetTextWithoutImage(string text)
    {
        iconImage.gameObject.SetActive(false);

        if (countText != null)
        {
            countText.gameObject.SetActive(true);
            countText.text = text;
        }
    }

    public void Fade(bool isShow, float transitionTime)
    {
    }

    /// <summary>
    /// Swaps between the normal and highlighted sprite of the current type; the overlay and other
    /// parts are untouched.
    /// </summary>
    public void EnableHightlight(bool enable)
    {
        if (Data != null && iconImage != null)
        {
            iconImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(Data.ElementType, enable));
        }
    }

    /// <summary>
    /// Showing the icon re-evaluates the freeze image from Data; hiding it always hides the freeze
    /// image too.
    /// </summary>
    public void EnableGem(bool enable)
    {
        if (iconImage != null)
        {
            iconImage.gameObject.SetActive(enable);
        }

        if (enable)
        {
            SetFreezeIcon();
        }
        else if (freezeImage != null)
        {
            freezeImage.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Position of the root transform computed against the UI camera; the fly paths add their
    /// offsets to this value.
    /// </summary>
    public Vector3 GetScreenPosition()
    {
        return Utils.GetScreenPosition(RootControl.Transform, Utils3D.FindUiCamera().transform);
    }

    /// <summary>
    /// Also becomes origPosition, so a later Enable returns the frame here.
    /// </summary>
    public void SetScreenPosition(Vector3 pos)
    {
        RootControl.transform.localPosition = pos;
        origPosition = pos;
    }

    public void SetScale(Vector3 scale)
    {
        RootControl.transform.localScale = scale;
    }

    /// <summary>
    /// Starts a single move without a per-frame handler and sets MoveState whatever its current
    /// value. onMoveFinish then sets Finish and raises OnFrameMoveFinish. Without a move effect
    /// nothing happens and MoveState is unchanged.
    /// </summary>
    public void MoveToPostion(Vector3 pos, float moveTime)
    {
        if (moveEffect != null)
        {
            moveEffect.Move(pos, moveTime);
            MoveState = ElementMoveState.MoveToPosition;
        }
    }

    /// <summary>
    /// Plays through formManager on this frame's own AudioSource; nothing is played when either is
    /// missing.
    /// </summary>
    public void PlaySound(string soundName)
    {
        if (formManager == null || audioSource == null)
        {
            return;
        }

        formManager.PlaySound(audioSource, soundName);
    }

    public void StopSound()
    {
        if (formManager == null || audioSource == null)
        {
            return;
        }

        formManager.StopSound(audioSource);
    }

    /// <summary>
    /// Plays the type's fly sound only when the gem data returns a non-empty key.
    /// </summary>
    public void PlayFlySound(int[] elementType)
    {
        if (elementType != null && match3Manager != null)
        {
            string uniq = match3Manager.gemData.GetFlySoundUniq(elementType);
            if (!string.IsNullOrEmpty(uniq))
            {
                PlaySound(uniq);
            }
        }
    }

    /// <summary>
    /// Raises the overlay's sorting order to 20, but only while the overlay is visible.
    /// </summary>
    public void TutorialHack()
    {
        if (overlayIconImage != null && overlayIconImage.gameObject.activeSelf)
        {
            overlayIconImage.sortingOrder = 20;
        }
    }

    public void PlayAnimation()
    {
        scaleEffect.PlayGemAnimation();
    }

    /// <summary>
    /// Pulses the scale out to (scale, scale, 1) and back to one, each step taking
    /// ELEMENT_FLY_UP_TIME, 0.2 seconds in all.
    /// </summary>
    public void PlayShieldAnimation(float scale)
    {
        List<Vector3> scales = new List<Vector3>() {
            new Vector3(scale, scale, 1),
            Vector3.one,
        };
        List<float> times = new List<float>() {
            ELEMENT_FLY_UP_TIME,
            ELEMENT_FLY_UP_TIME,
        };
        scaleEffect.Scale(scales, times);
    }

    /// <summary>
    /// Starts only from None, attaching OnFlyToPetUpdate; a call in any other state changes
    /// nothing. With an empty list the piece drifts and fades instead of flying to a target.
    /// </summary>
    public void FlyToPet(List<Vector3> targetPos)
    {
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnFlyToPetUpdate;

            this.flyTargetPos = targetPos;
        }
    }

    /// <summary>
    /// With a pet the first wait is 0.2 seconds; otherwise it is 0.14 seconds with the highlight
    /// sprite on. MoveState becomes FlyToBossWait in any case, but the handler is attached only
    /// from None, so from another state this relies on OnFlyToPetUpdate already being attached.
    /// </summary>
    public void FlyToBoss(List<Vector3> targetPos, bool withPet, bool shield)
    {
        flyTargetPos = targetPos;
        bossShield = shield;
        if (withPet)
        {
            stateWaitTime = Time.time + ELEMENT_FLY_TO_BOSS_WAIT_TIME;
        }
        else
        {
            stateWaitTime = Time.time + WAIT_HIGHLIGHT_TIME;
            EnableHightlight(true);
        }

        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnFlyToPetUpdate;
        }
        MoveState = ElementMoveState.FlyToBossWait;
    }

    /// <summary>
    /// Only OnFlyToPetUpdate handles AlphaStartHide, so this has an effect only while that handler
    /// is attached.
    /// </summary>
    public void Hide()
    {
        MoveState = ElementMoveState.AlphaStartHide;
    }

    /// <summary>
    /// Per-frame driver for pet and boss flights. Pet path with targets, starting at t = 10.00:
    /// None offsets the piece by (0, -45), scales it to 1.5 and sets a 10.14 deadline. FlyUpReady
    /// waits for that deadline. WaitHighlight finds the same deadline already passed and flies to
    /// flyTargetPos[0] in 0.2 seconds. onMoveFinish then sets FlyToPetReady, which no case here
    /// handles, so the handler stays attached.
    /// </summary>
    public void OnFlyToPetUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    EnableHightlight(true);
                    Vector3 flyUpPos;
                    if (flyTargetPos.Count > 0)
                    {
                        flyUpPos = GetScreenPosition() + new Vector3(0, -45, 0);
                        scaleEffect.Scale(new List<Vector3>() { FRAME_BIG_SCALE_1_5 }, new List<float>() { ELEMENT_FLY_UP_TIME });
                        moveEffect.Move(flyUpPos, ELEMENT_FLY_UP_TIME);
                        MoveState = ElementMoveState.FlyUpReady;
                    }
                    else
                    {
                        // With no targets the piece moves by (0, 65) and fades; onFadeFinish then
                        // leads to AlphaHideReady and Finish.
                        flyUpPos = GetScreenPosition() + new Vector3(0, 65, 0);
                        moveEffect.Move(flyUpPos, ELEMENT_FLY_UP_AND_HIDE_TIME);
                        fadeEffect.AlphaShow(false, ELEMENT_ALPHA_SHOW_TIME);
                        MoveState = ElementMoveState.AlphaHide;
                    }
                    stateWaitTime = Time.time + WAIT_HIGHLIGHT_TIME;
                    break;
                }
            case ElementMoveState.FlyUpReady:
                {
                    if (Time.time > stateWaitTime)
                    {
                        if (flyTargetPos.Count > 0)
                        {
                            MoveState = ElementMoveState.WaitHighlight;
                        }
                        else
                        {
                            MoveState = ElementMoveState.FlyToPetReady;
                        }
                    }
                    break;
                }
            case ElementMoveState.WaitHighlight:
                {
                    if (Time.time > stateWaitTime)
                    {
                        if (flyTargetPos.Count > 0)
                        {
                            float moveTime = ELEMENT_FLY_TO_PET_TIME;
                            scaleEffect.Scale(new List<Vector3>() { FRAME_SMALL_SCALE }, new List<float>() { moveTime });
                            moveEffect.Move(flyTargetPos[0], moveTime);
                            MoveState = ElementMoveState.FlyToPet;
                        }
                        else
                        {
                            MoveState = ElementMoveState.FlyToPetReady;
                        }
                        
                    }
                    break;
                }
            // Boss path, entered directly from FlyToBoss. After the deadline, alpha and scale are
            // reset before the shrink and flight; with no targets it goes to the fade-out instead.
            case ElementMoveState.FlyToBossWait:
                {
                    if (Time.time > stateWaitTime)
                    {
                        if (fadeEffect != null)
                        {
                            fadeEffect.SetAlpha(1);
                        }
                        RootControl.transform.localScale = Vector3.one;
                        if (flyTargetPos.Count > 0)
                        {
                            scaleEffect.Scale(new List<Vector3>() { FRAME_SMALL_SCALE }, new List<float>() { ELEMENT_ALPHA_SHOW_TIME });
                            float moveTime = ELEMENT_FLY_TO_BOSS_WAIT_TIME;
                            // Columns below 2 fly faster: the 0.2 second move becomes 0.2 / 3 ≈
                            // 0.067 for column 0 and 0.2 / 2 = 0.1 for column 1.
                            if (Data.Col < 2)
                            {
                                moveTime = moveTime / (3 - Data.Col);
                            }

                            moveEffect.Move(flyTargetPos[0], moveTime);
                            MoveState = ElementMoveState.FlyToBoss;
                        }
                        else
                        {
                            MoveState = ElementMoveState.AlphaStartHide;
                        }
                    }

                    break;
                }
            // Set by onMoveFinish when a shielded boss is reached: the piece grows to 1.2 and
            // flies toward a random side.
            case ElementMoveState.FlyAwayFromBoss:
                {
                    scaleEffect.Scale(new List<Vector3>() { FRAME_BIG_SCALE_1_2}, new List<float>() { ELEMENT_ALPHA_SHOW_TIME });
                    // Random.Range(0, 100) with ints yields 0 to 99, so each side is picked half
                    // the time. x is half the screen width, negative or positive, divided by
                    // config.ScreenCoef; y is an int from 300 to 1023.
                    float aXPos = UnityEngine.Random.Range(0, 100) < 50 ? (float)Screen.width * (-0.5F) : (float)Screen.width * 0.5F;
                    float yPos = UnityEngine.Random.Range(300, 1024);
                    Vector3 errorPos = new Vector3((float)aXPos / config.ScreenCoef, yPos, 1);
                    moveEffect.Move(errorPos, ELEMENT_ALPHA_SHOW_TIME);
                    MoveState = ElementMoveState.FlyAwayFromBossWait;
                    StopSound();
                    PlaySound("hit_boss_shield");
                    break;
                }
            // Unshielded hit: waits out the 0.5 second deadline set in onMoveFinish before
            // finishing.
            case ElementMoveState.BossWaitHit:
                {
                    if (Time.time > stateWaitTime)
                    {
                        MoveState = ElementMoveState.AlphaHideReady;
                    }
                    break;
                }
            case ElementMoveState.AlphaStartHide:
                {
                    fadeEffect.AlphaShow(false, ELEMENT_ALPHA_SHOW_TIME);
                    MoveState = ElementMoveState.AlphaHide;
                    break;
                }
            // Common end of the boss and no-target paths: detaches this handler and leaves
            // MoveState at Finish.
            case ElementMoveState.AlphaHideReady:
                {
                    RootControl.OnUpdate -= OnFlyToPetUpdate;
                    MoveState = ElementMoveState.Finish;
                    break;
                }
        }
    }

    /// <summary>
    /// Starts only from None. The first step runs at once by a direct call; the update handler is
    /// attached only when more than one waypoint is given. An empty list leaves MoveState at None
    /// and raises no event.
    /// </summary>
    public void FallDown(List<Vector3> targetPos)
    {
        if (MoveState == ElementMoveState.None)
        {
            this.flyTargetPos = targetPos;
            if (flyTargetPos.Count > 1)
            {
                RootControl.OnUpdate += OnFallDownUpdate;
            }
            OnFallDownUpdate(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Each call from None takes the next waypoint off the front of the list. With three waypoints,
    /// step 1 runs at once, leaving 2. Each move finish sets None and the next frame starts the
    /// next step. After the third the list is empty, so onMoveFinish raises OnFallDownFinish and
    /// sets Finish.
    /// </summary>
    public void OnFallDownUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    if (flyTargetPos.Count > 0)
                    {
                        moveEffect.Move(flyTargetPos[0], ELEMENT_FALL_DOWN_TIME);
                        flyTargetPos.RemoveAt(0);
                        MoveState = ElementMoveState.FallDown;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// The list is replaced in any state, but the handler is attached only from None. The list
    /// needs at least one entry, since the first frame reads flyTargetPos[0].
    /// </summary>
    public void FlyToBoard(List<Vector3> targetPos)
    {
        flyTargetPos = targetPos;
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnFlyToBoardUpdate;
        }
    }

    public void OnFlyToBoardUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    moveEffect.Move(flyTargetPos[0], ELEMENT_FLY_TO_BOARD_TIME);
                    float scaleTime = ELEMENT_FLY_TO_BOSS_WAIT_TIME;
                    // Grows to 1.5 and back to 1, 0.2 seconds each, matching the 0.4 second move.
                    scaleEffect.Scale(new List<Vector3>() { FRAME_BIG_SCALE_1_5, Vector3.one }, new List<float>() { scaleTime, scaleTime });
                    
                    MoveState = ElementMoveState.FlyToBoard;
                    break;
                }
            case ElementMoveState.FlyToBoardReady:
                {
                    RootControl.OnUpdate -= OnFlyToBoardUpdate;
                    MoveState = ElementMoveState.Finish;
                    break;
                }
        }
    }

    /// <summary>
    /// Starts only from None. The piece shifts by (0, -45) while growing to 1.5 over 0.5 seconds,
    /// then shifts 500 along y while fading over 0.5 seconds, finishing when the fade ends.
    /// </summary>
    public void FlyAndHide()
    {
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnFlyAndHideUpdate;
        }
    }

    public void OnFlyAndHideUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    Vector3 moveTo = GetScreenPosition() + new Vector3(0, -45, 0);
                    scaleEffect.Scale(new List<Vector3>() { FRAME_BIG_SCALE_1_5 }, new List<float>() { PRIZE_ELEMENT_FLY_UP_TIME });
                    moveEffect.Move(moveTo, PRIZE_ELEMENT_FLY_UP_TIME);
                    MoveState = ElementMoveState.FlyUp;
                    break;
                }
            case ElementMoveState.FlyUpReady:
                {
                    // GetScreenPosition is read again here, so the second offset is taken from
                    // where the first move ended.
                    Vector3 moveTo = GetScreenPosition() + new Vector3(0, 500, 0);
                    fadeEffect.AlphaShow(false, PRIZE_ELEMENT_FLY_AWAY_TIME);
                    moveEffect.Move(moveTo, PRIZE_ELEMENT_FLY_AWAY_TIME);
                    MoveState = ElementMoveState.AlphaHide;
                    break;
                }
            case ElementMoveState.AlphaHideReady:
                {
                    RootControl.OnUpdate -= OnFlyAndHideUpdate;
                    MoveState = ElementMoveState.Finish;
                    break;
                }
        }
    }

    /// <summary>
    /// Starts only from None. Pops to 1.2, then shrinks to zero, 0.1 seconds each, while fading
    /// over 0.2 seconds; completion comes from the fade, since onScaleFinish does nothing.
    /// </summary>
    public void Explode()
    {
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnExplodeUpdate;
        }
    }

    public void OnExplodeUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    scaleEffect.Scale(new List<Vector3>() { FRAME_BIG_SCALE_1_2, Vector3.zero }, new List<float>() { ELEMENT_FLY_UP_TIME, ELEMENT_FLY_UP_TIME });
                    fadeEffect.AlphaShow(false, 0.2f);
                    MoveState = ElementMoveState.AlphaHide;
                    break;
                }
            case ElementMoveState.AlphaHideReady:
                {
                    RootControl.OnUpdate -= OnExplodeUpdate;
                    MoveState = ElementMoveState.Finish;
                    break;
                }
        }
    }

    /// <summary>
    /// Wraps the single target in a new list; the handler is attached only from None.
    /// </summary>
    public void JumpTo(Vector3 targetPos)
    {
        flyTargetPos = new List<Vector3>() { targetPos };
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnJumpUpdate;
        }
    }

    /// <summary>
    /// Squashes to 0.85 for 0.1 seconds, then jumps: the scale runs 1.2, 0.85, 1 over 0.1, 0.3 and
    /// 0.1 seconds while the move takes 0.4 seconds. The 0.5 second deadline equals the scale
    /// sequence, so JumpReady, reached when the move ends, still waits for the scaling before
    /// Finish.
    /// </summary>
    public void OnJumpUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    scaleEffect.Scale(new List<Vector3>() { new Vector3(0.85f, 0.85f, 1) }, new List<float>() { ELEMENT_FLY_UP_TIME });
                    MoveState = ElementMoveState.JumpStart;
                    stateWaitTime = Time.time + ELEMENT_FLY_UP_TIME;
                    break;
                }
            case ElementMoveState.JumpStart:
                {
                    if (Time.time > stateWaitTime)
                    {
                        scaleEffect.Scale(new List<Vector3>() { FRAME_BIG_SCALE_1_2, new Vector3(0.85f, 0.85f, 1), Vector3.one }, 
                            new List<float>() {ELEMENT_FLY_UP_TIME, 0.3f, ELEMENT_FLY_UP_TIME });
                        moveEffect.Move(flyTargetPos[0], ELEMENT_FLY_TO_BOARD_TIME);
                        MoveState = ElementMoveState.Jump;
                        stateWaitTime = Time.time + 0.5f;
                    }
                    break;
                }
            case ElementMoveState.JumpReady:
                {
                    if (Time.time > stateWaitTime)
                    {
                        RootControl.OnUpdate -= OnJumpUpdate;
                        MoveState = ElementMoveState.Finish;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Index of the waypoint last moved to.
    /// </summary>
    private int movePointCounter = 0;
    /// <summary>
    /// Extra passes after the first; a negative value repeats without end.
    /// </summary>
    private int movePointLoop = 0;
    /// <summary>
    /// Snaps to the first point, which also sets origPosition, and sets MoveToPoints from any
    /// state; the handler is attached only from None. With points A, B, C and loop 1, the piece
    /// starts at A and moves to B and C. It then returns to A, moves to B and C again and finishes:
    /// loop + 1 passes in all.
    /// </summary>
    public void MoveToPoitns(List<Vector3> targetPosList, int loop) 
    {
        movePointCounter = 0;
        movePointLoop = loop;
        flyTargetPos = targetPosList;
        if (flyTargetPos != null && flyTargetPos.Count > 0)
        {
            SetScreenPosition(flyTargetPos[0]);
        }
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnMoveToPointsUpdate;
        }
        MoveState = ElementMoveState.MoveToPoints;
    }

    /// <summary>
    /// Resets to None and detaches the handler so another path can start; the Clear also empties
    /// the caller's list.
    /// </summary>
    public void StopMovePoints()
    {
        MoveState = ElementMoveState.None;
        if (flyTargetPos != null)
        {
            flyTargetPos.Clear();
        }
        movePointCounter = 0;
        movePointLoop = 0;
        RootControl.OnUpdate -= OnMoveToPointsUpdate;
        if (moveEffect != null)
        {
            moveEffect.Stop();
        }
    }

    /// <summary>
    /// Runs at the start and at the end of each pass. The counter is incremented before the check,
    /// so at the end of a pass it is past the list and a loop branch either restarts from point 0
    /// or finishes. A single-point list with loop 0 finishes on the first frame.
    /// </summary>
    public void OnMoveToPointsUpdate(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.MoveToPoints:
                {
                    MoveState = ElementMoveState.MoveToPointsWait;
                    movePointCounter++;
                    if (movePointCounter < flyTargetPos.Count)
                    {
                        moveEffect.Move(flyTargetPos[movePointCounter], ELEMENT_FLY_TO_BOARD_TIME);
                    }
                    else if (movePointLoop < 0)
                    {
                        movePointCounter = 0;
                        moveEffect.Move(flyTargetPos[movePointCounter], ELEMENT_FLY_TO_BOARD_TIME);
                    }
                    else if (movePointLoop == 0)
                    {
                        RootControl.OnUpdate -= OnMoveToPointsUpdate;
                        MoveState = ElementMoveState.Finish;
                    }
                    else
                    {
                        movePointLoop--;
                        movePointCounter = 0;
                        moveEffect.Move(flyTargetPos[movePointCounter], ELEMENT_FLY_TO_BOARD_TIME);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Flies to one target in 0.35 seconds, attaching the handler only from None. When the move
    /// ends, the handler detaches, sets Finish and raises OnFrameMoveFinish.
    /// </summary>
    public void FlyUpAward(Vector3 targetPos)
    {
        flyTargetPos = new List<Vector3>() { targetPos };
        if (MoveState == ElementMoveState.None)
        {
            RootControl.OnUpdate += OnFlyUpAward;
        }
    }

    public void OnFlyUpAward(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.None:
                {
                    if (flyTargetPos.Count > 0)
                    {
                        moveEffect.Move(flyTargetPos[0], 0.35f);
                    }
                    MoveState = ElementMoveState.FlyUp;
                    break;
                }
            case ElementMoveState.FlyUpReady:
                {
                    RootControl.OnUpdate -= OnFlyUpAward;
                    MoveState = ElementMoveState.Finish;
                    if (OnFrameMoveFinish != null)
                    {
                        OnFrameMoveFinish(this, EventArgs.Empty);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Only a fade started in a hide state advances anything; other fades are ignored.
    /// </summary>
    private void onFadeFinish(object sender, EventArgs e)
    {
        if (MoveState == ElementMoveState.AlphaHide)
        {
            MoveState = ElementMoveState.AlphaHideReady;
        }
    }

    /// <summary>
    /// Shared completion point for every motion path: the current MoveState tells which move just
    /// ended. States not listed, such as FlyUpReady, AlphaHide or FlyToPetReady, ignore the event.
    /// </summary>
    private void onMoveFinish(object sender, EventArgs e)
    {
        switch (MoveState)
        {
            case ElementMoveState.FlyUp:
                {
                    MoveState = ElementMoveState.FlyUpReady;
                    break;
                }
            case ElementMoveState.FlyToPet:
                {
                    if (fadeEffect != null)
                    {
                        fadeEffect.SetAlpha(0);
                    }
                    PlaySound("inventory_group");
                    MoveState = ElementMoveState.FlyToPetReady;
                    break;
                }
            case ElementMoveState.FlyToBoss:
                {
                    if (bossShield)
                    {
                        // The bounce itself is started by OnFlyToPetUpdate on the following frame.
                        MoveState = ElementMoveState.FlyAwayFromBoss;
                        if (OnFlyAwayFromShield != null)
                        {
                            OnFlyAwayFromShield(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        fadeEffect.SetAlpha(0);
                        MoveState = ElementMoveState.BossWaitHit;
                        PlaySound("hit_boss");
                        stateWaitTime = Time.time + 0.5f;
                    }
                    break;
                }
            case ElementMoveState.FlyAwayFromBossWait:
                {
                    fadeEffect.SetAlpha(0);
                    MoveState = ElementMoveState.AlphaHideReady;
                    break;
                }
            // With more waypoints it goes back to None, so OnFallDownUpdate starts the next step.
            // After the last one it raises the event with the cell coordinates, detaches the
            // handler and sets Finish.
            case ElementMoveState.FallDown:
                {
                    IsFalling = false;
                    if (flyTargetPos.Count > 0)
                    {
                        MoveState = ElementMoveState.None;
                    }
                    else
                    {
                        if (OnFallDownFinish != null && Data != null)
                            OnFallDownFinish(Data.Row, Data.Col);
                        RootControl.OnUpdate -= OnFallDownUpdate;
                        MoveState = ElementMoveState.Finish;
                    }
                    break;
                }
            case ElementMoveState.FlyToBoard:
                {
                    MoveState = ElementMoveState.FlyToBoardReady;
                    break;
                }
            case ElementMoveState.Jump:
                {
                    MoveState = ElementMoveState.JumpReady;
                    break;
                }
            // Steps through the rest of the pass; past the end it hands back to MoveToPoints, so
            // the update handler decides whether to loop.
            case ElementMoveState.MoveToPointsWait:
                {
                    movePointCounter++;
                    if (movePointCounter < flyTargetPos.Count)
                    {
                        moveEffect.Move(flyTargetPos[movePointCounter], ELEMENT_FLY_TO_BOARD_TIME);
                    }
                    else
                    {
                        MoveState = ElementMoveState.MoveToPoints;
                    }
                    break;
                }
            case ElementMoveState.MoveToPosition:
                {
                    MoveState = ElementMoveState.Finish;
                    if (OnFrameMoveFinish != null)
                    {
                        OnFrameMoveFinish(this, EventArgs.Empty);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Scale completion advances no state; the paths wait on moves, fades or deadlines instead.
    /// </summary>
    private void onScaleFinish(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Moves back to origPosition and calls base.Enable only when the object is inactive.
    /// </summary>
    public override void Enable()
    {
        RootControl.transform.localPosition = origPosition;
        if (!RootControl.gameObject.activeSelf)
        {
            base.Enable();
        }
    }

    /// <summary>
    /// Neither deactivates the object nor calls base.Disable; it only parks the frame at
    /// HIDE_POSITION. EnableObject and DisableObject change the active state instead.
    /// </summary>
    public override void Disable()
    {
        RootControl.transform.localPosition = HIDE_POSITION;
    }

    public void EnableObject()
    {
        if (RootControl != null && !RootControl.gameObject.activeSelf)
        {
            RootControl.gameObject.SetActive(true);
        }
    }

    public void DisableObject()
    {
        if (RootControl != null && RootControl.gameObject.activeSelf)
        {
            RootControl.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clean up any resources used.
    /// </summary>
    public override void Dispose()
    {
        // Deactivates the root and detaches it from its parent before the effects and handlers are
        // released.
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        if (fadeEffect != null)
        {
            fadeEffect.OnFadeFinish -= onFadeFinish;
            
            fadeEffect.Dispose();
            fadeEffect = null;
        }

        if (moveEffect != null)
        {
            moveEffect.OnMoveFinish -= onMoveFinish;
            
            moveEffect.Dispose();
            moveEffect = null;
        }

        if (scaleEffect != null)
        {
            scaleEffect.OnScaleFinish -= onScaleFinish;
            
            scaleEffect.Dispose();
            scaleEffect = null;
        }

        // Removes the fly-to-pet, fall-down and fly-to-board update handlers.
        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnFlyToPetUpdate;
            RootControl.OnUpdate -= OnFallDownUpdate;
            RootControl.OnUpdate -= OnFlyToBoardUpdate;
        }

        iconGui = null;
        iconImage = null;
        overlayIconImage = null;

        topWallImage = null;
        leftWallImage = null;
        freezeImage = null;
        config = null;
        match3Manager = null;

        base.Dispose();
    }

    #endregion
}
