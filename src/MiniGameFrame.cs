/*
 * Shows a clickable box button in the lobby that reports clicks through OnMinigameButtonClick only
 * while isActive is set. It reports through OnMinigameButtonHide once its fade-out ends. SetData
 * stores the id and enables clicks; both animations disable them first, and the end of any scale
 * run on the ScaleControlEffect sets isActive again. InitFormControls expects ScaleControlEffect
 * and FadeSpriteEffect components on the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.UI;

class MiniGameFrame : GuiFrame
{
    public delegate void OnMinigameButtonClickHandler(MiniGameFrame frame);
    public delegate void OnMinigameButtonHideHandler(MiniGameFrame frame);

    public OnMinigameButtonClickHandler OnMinigameButtonClick;
    public OnMinigameButtonHideHandler OnMinigameButtonHide;

    /// <summary>
    /// Prefix of the sprite name; InitFormControls appends a number to it.
    /// </summary>
    private const string BOX_BUTTON_IMAGE = "door_";

    private Image boxButtImage;
    private Button boxButton;

    private ScaleControlEffect scaleEffect;
    private FadeSpriteEffect fadeEffect;

    private float alphaTime = 0.5f;
    private bool isActive;

    public int Id;

    public MiniGameFrame(FormManager formManager) : base(formManager)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "MiniGameFrame"; }
    }

    protected override void InitFormControls()
    {
        var button = RootControl.Find("BoxButton");
        if (button != null)
        {
            boxButton = button.GetComponent<Button>();
            boxButton.onClick.AddListener(OnBoxButtonClick);

            boxButtImage = button.GetComponent<Image>();
            // Unity's integer Random.Range excludes its upper bound, so the sprite is door_1 or
            // door_2.
            boxButtImage.sprite = formManager.GetItemIcon(BOX_BUTTON_IMAGE + Random.Range(1, 3));
        }

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
        scaleEffect.OnScaleFinish += OnScaleFinish;

        fadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        fadeEffect.OnFadeFinish += OnFadeFinish;
    }

    private void OnFadeFinish(object sender, EventArgs eventArgs)
    {
        if(OnMinigameButtonHide != null)
            OnMinigameButtonHide(this);
    }

    private void OnScaleFinish(object sender, EventArgs eventArgs)
    {
        isActive = true;
    }

    public void SetData(int id)
    {
        Id = id;
        isActive = true;
    }

    private void OnBoxButtonClick()
    {
        // Clicks during an animation, or before SetData, are ignored because isActive is false
        // then.
        if (OnMinigameButtonClick != null && isActive)
        {
            OnMinigameButtonClick(this);
        }
    }

    public void PlayScaleAnimation()
    {
        isActive = false;
        // A quick pop: up to 1.2, then back to 1, with the paired duration list giving 0.15 s per
        // step.
        var scaleList = new List<Vector3> { new Vector3(1.2f, 1.2f, 1f), new Vector3(1f, 1f, 1f) };
        var durationList = new List<float> { 0.15f, 0.15f };
        scaleEffect.Scale(scaleList, durationList);
    }

    public void PlayFadeAnimation()
    {
        isActive = false;
        // Grows to 2.5 while fading out over the same 0.3 s; the fade end raises
        // OnMinigameButtonHide.
        var scaleList = new List<Vector3> { new Vector3(2.5f,2.5f,1f)};
        var durationList = new List<float> { 0.3f };
        scaleEffect.Scale(scaleList, durationList);
        fadeEffect.AlphaShow(false, 0.3f);
    }

    public Vector3 GetScreenPosition()
    {
        return Utils.GetScreenPosition(this.RootControl.Transform, Utils3D.FindUiCamera().transform);
    }

    public void SetScreenPosition(Vector3 pos)
    {
        RootControl.transform.localPosition = pos;
    }

    /// <summary>
    /// Restores full alpha and unit scale, undoing PlayFadeAnimation so the frame can be shown
    /// again.
    /// </summary>
    public void Reset()
    {
        if (fadeEffect != null)
        {
            fadeEffect.SetAlpha(1f);
        }
        RootControl.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Handlers are removed before the references are cleared, so the effects no longer call into
    /// this frame.
    /// </summary>
    public override void Dispose()
    {
        if (fadeEffect != null)
        {
            fadeEffect.OnFadeFinish -= OnFadeFinish;
        }

        if (scaleEffect != null)
        {
            scaleEffect.OnScaleFinish -= OnScaleFinish;
        }

        scaleEffect = null;
        fadeEffect = null;
        boxButtImage = null;

        base.Dispose();
    }
}
