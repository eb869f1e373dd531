/*
 * Shows one lottery prize, its icon and amount, and animates it with the move, scale, fade and
 * text-roll effect components on the root. Motion is a state machine held in MoveState. A
 * per-frame update handler starts each step and switches to a waiting state, and the finish events
 * of the effects switch it to the next ready state, which the next update acts on. FlyAndHide and
 * FlyAndHideSlow drop, settle and then rise with a fade-out; FlyAndHideSlowPulse rises while
 * pulsing in scale and counting the amount up. Either path ends by raising OnFlyFinish, removing
 * its handler and leaving MoveState at Finish until Reset sets it back to None.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class MiniGamePrizeFrame : GuiFrame
{
    public delegate void OnFlyFinishHandler(MiniGamePrizeFrame frame);

    public OnFlyFinishHandler OnFlyFinish;

    /// <summary>
    /// Durations in seconds, passed to SetTimes by the three fly methods.
    /// </summary>
    private const float ELEMENT_FLY_UP_TIME = 0.3f;
    private const float ELEMENT_FLY_DOWN_TIME = 0.3f;
    private const float SLOW_FLY_UP = 0.7f;
    private const float VERY_SLOW_FLY_UP = 3f;
    private const float SLOW_FLY_DOWN = 0.3f;
    private const float CUT_FLY_DOWN = 0.15f;
    /// <summary>
    /// Vertical offsets added to the screen position to get move targets; a negative value moves
    /// the prize down.
    /// </summary>
    private const float UP_DEST_SLOW = 1000f;
    private const float DOWN_DEST_SLOW = 0f;
    private const float UP_DEST_FAST = 500f;
    private const float DOWN_DEST_FAST = -100f;
    private const float UP_DEST_SLOW_PULSE = 820f;

    private readonly Vector3 FRAME_BIG_SCALE_1_5 = new Vector3(1.5f, 1.5f, 1f);

    private FadeSpriteEffect fadeEffect;
    private MoveControlEffect moveEffect;
    private ScaleControlEffect scaleEffect;
    private RollTextEffect rollTextEffect;

    private LocalizationManager localizationManager;

    #region Member fields

    public Image PrizeImage;
    public TextMeshProUGUI PrizeCountText;
    private string formatedText = string.Empty;
    private MinigamePrizeState MoveState;
    private float stateWaitTime;
    /// <summary>
    /// In the pulse path, TimeToNone is the grow time, TimeToDown the shrink time and TimeToUp the
    /// length of the whole rise.
    /// </summary>
    private float TimeToNone = ELEMENT_FLY_UP_TIME;
    private float TimeToDown = ELEMENT_FLY_DOWN_TIME;
    private float TimeToUp = ELEMENT_FLY_UP_TIME;
    private float UpDest = UP_DEST_FAST;
    private float DownDest = DOWN_DEST_FAST;

    public Color EffectColor = Color.white;
    private readonly Vector3 FRAME_BIG_SCALE_1 = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Added to multiplicatorScale at each grow step, so successive pulses reach 1.03, 1.06, 1.09
    /// and so on until the rise ends.
    /// </summary>
    private readonly Vector3 FRAME_BIG_SCALE_INCR = new Vector3(0.03f, 0.03f, 0f);
    private Vector3 multiplicatorScale = new Vector3();

    public ILotteryAward Award;
    /// <summary>
    /// Money amount of the current award, or -1 for any other award type; it decides whether the
    /// label starts at 0 and gets rolled up.
    /// </summary>
    private int count;
    /// <summary>
    /// Roll-counter inputs for the pulse path: startTime is when the rise began, timeCounter is the
    /// current time and rewMax is the final value.
    /// </summary>
    private float timeCounter;
    private float startTime;
    private int rewMax;
    public int PosId;

    #endregion

    #region

    public MiniGamePrizeFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager)
    {
        this.localizationManager = localizationManager;
    }

    #endregion

    #region Properties

    public string JackpotText
    {
        get { return formatedText; }
        private set { }
    }

    #endregion

    #region Overrides of GuiFrame

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override string PrefabName
    {
        get { return "MiniGamePrizeFrame"; }
    }

    #endregion

    #region Overrides of GuiFrame

    protected override void InitFormControls()
    {
        var image = RootControl.Find("image");
        if (image != null)
        {
            PrizeImage = image.GetComponent<Image>();
        }

        var textContainer = RootControl.Find("text");
        if (textContainer != null)
        {
            PrizeCountText = textContainer.GetComponent<TextMeshProUGUI>();
            rollTextEffect = textContainer.GetComponent<RollTextEffect>();
            if (rollTextEffect != null)
            {
                rollTextEffect.Init(RootControl, PrizeCountText);
            }
        }

        fadeEffect = RootControl.GetComponent<FadeSpriteEffect>();

        // ReSharper disable once MergeConditionalExpression
        if (fadeEffect != null)
        {
            fadeEffect.OnFadeFinish += onFadeFinish;
        }

        moveEffect = RootControl.GetComponent<MoveControlEffect>();
        // ReSharper disable once MergeConditionalExpression
        if (moveEffect != null)
        {
            moveEffect.OnMoveFinish += onMoveFinish;
        }

        scaleEffect = RootControl.GetComponent<ScaleControlEffect>();
        // ReSharper disable once InvertIf
        if (scaleEffect != null)
        {
            scaleEffect.OnScaleFinish += onScaleFinish;
        }
    }

    public void SetData(ILotteryAward lottoAward)
    {
        // Resets the colour and count, then picks the icon, colour and congratulation text by
        // award type; only money awards set count and formatedText, whose format string gets the
        // amount as its first argument.
        this.Award = lottoAward;
        EffectColor = Color.white;
        Sprite icon = null;
        string effectText = string.Empty;
        string text = string.Empty;
        count = -1;
        if (lottoAward is MoneyAward)
        {
            MoneyAward award = lottoAward as MoneyAward;
            switch (award.PrizeType)
            {
                case CurrencyType.GOLD:
                    icon = formManager.GetItemIcon("money_1");
                    EffectColor = Color.yellow;
                    effectText = localizationManager.Translate("congratulation_gold");
                    break;
                case CurrencyType.PLATINA:
                    icon = formManager.GetItemIcon("money_2");
                    EffectColor = Color.grey;
                    effectText = localizationManager.Translate("congratulation_stone");
                    break;
                case CurrencyType.EMERALD:
                    icon = formManager.GetItemIcon("diamond_up");
                    EffectColor = Color.blue;
                    effectText = localizationManager.Translate("congratulation_diamond");
                    break;
            }

            text = award.Prize.ToString();
            count = award.Prize;

            formatedText = string.Format(effectText, award.Prize.ToString());
        }
        else if (lottoAward is EnergyAward)
        {
            EnergyAward award = lottoAward as EnergyAward;
            icon = formManager.GetItemIcon("bottle_1");
            text = "+" + award.Prize;
        }
        else if (lottoAward is EnergyExtensionAward)
        {
            EnergyExtensionAward award = lottoAward as EnergyExtensionAward;
            icon = formManager.GetItemIcon("bottle_2");
            text = "+" + award.Prize + " max";
        }
        else if (lottoAward is PetAward)
        {
            PetAward award = lottoAward as PetAward;
            // Pet awards supply only an icon, so the label text passed on stays empty.
            icon = formManager.GetPetUpgradeIcon((int) award.Prize.PetType, award.Prize.PetSubType, award.Prize.PetGrade);
        }
        SetData(icon, text, count);
    }

    public void SetData(Sprite sprite, string text, int count)
    {
        // Nothing changes when the sprite is null, for example with a currency the switch above
        // does not cover.
        if (sprite != null)
        {
            PrizeImage.sprite = sprite;
            PrizeImage.material = formManager.GetMaterial(sprite.texture.name);
            // A money award shows 0 so the roll can count up from it; any other award shows its
            // text as is.
            PrizeCountText.text = count == -1 ? text : "0";
        }
    }

    public Vector3 GetScreenPosition()
    {
        return Utils.GetScreenPosition(RootControl.Transform, Utils3D.FindUiCamera().transform);
    }

    public void SetScreenPosition(Vector3 pos)
    {
        RootControl.transform.localPosition = pos;
    }

    /// <summary>
    /// Returns the frame to its starting look and to state None, which the fly methods require
    /// before they attach their update handler again.
    /// </summary>
    public void Reset()
    {
        if (fadeEffect != null)
        {
            fadeEffect.SetAlpha(1);
        }

        RootControl.transform.localScale = Vector3.one;

        MoveState = MinigamePrizeState.None;

        rollTextEffect.Stop();
    }

    #endregion

    /// <summary>
    /// Элемент летит вверх и пропадает
    /// </summary>
    public void FlyAndHide()
    {
        // Fast path: moves toward 100 below the current position in 0.3 s, settles 5 lower in 0.3
        // s, then rises 500 while fading out in 0.3 s.
        SetTimes(ELEMENT_FLY_UP_TIME, ELEMENT_FLY_DOWN_TIME, ELEMENT_FLY_UP_TIME);
        UpDest = UP_DEST_FAST;
        DownDest = DOWN_DEST_FAST;

        // The handler is only attached from state None, so a frame that has already flown must be
        // Reset first.
        if (MoveState == MinigamePrizeState.None)
        {
            RootControl.OnUpdate += OnFlyAndHideUpdate;
        }
    }

    /// <summary>
    /// Элемент медленно улитает вверх и пропадает
    /// </summary>
    public void FlyAndHideSlow()
    {
        // Slow path: a DownDest of 0 keeps the first move in place, then the prize rises 1000 over
        // 0.7 s while fading.
        SetTimes(SLOW_FLY_UP, SLOW_FLY_UP, SLOW_FLY_UP);
        UpDest = UP_DEST_SLOW;
        DownDest = DOWN_DEST_SLOW;


        if (MoveState == MinigamePrizeState.None)
        {
            RootControl.OnUpdate += OnFlyAndHideUpdate;
        }
    }

    public void SetTimes(float TimeToNone, float TimeToDown, float TimeToUp)
    {
        this.TimeToNone = TimeToNone;
        this.TimeToDown = TimeToDown;
        this.TimeToUp = TimeToUp;
    }

    /// <summary>
    ///Элемент тихо улитает вверх и пульсируя
    /// </summary>
    public void FlyAndHideSlowPulse()
    {
        // The scale grows over 0.3 s and shrinks over 0.15 s, repeating while the 820 rise takes 3
        // s; this path does not use DownDest.
        SetTimes(ELEMENT_FLY_UP_TIME, CUT_FLY_DOWN, VERY_SLOW_FLY_UP);
        UpDest = UP_DEST_SLOW_PULSE;

        if (MoveState == MinigamePrizeState.None)
        {
            RootControl.OnUpdate += OnFlyPulse;
        }
    }

    private void OnFlyPulse(object sender, EventArgs e)
    {
        // Read on every tick for the counter below; the first tick also sets startTime to the same
        // time, so the counter starts at 0.
        timeCounter = Time.time;
        switch (MoveState)
        {
            case MinigamePrizeState.None:
                // A money prize takes the maximum from its amount; otherwise it is read from the
                // label as it is now, and text that is not a number leaves rewMax at 0 and the
                // counter shows 0 throughout.
                int.TryParse(PrizeCountText.text, out rewMax);
                if (count != -1)
                {
                    rewMax = count;
                }
                startTime = Time.time;
                multiplicatorScale = new Vector3(FRAME_BIG_SCALE_1.x, FRAME_BIG_SCALE_1.y, FRAME_BIG_SCALE_1.z);
                MoveState = MinigamePrizeState.FlyUpPulseToBig;        
                // The rise is a single move; when it finishes, in any pulse state, onMoveFinish
                // ends the pulsing.
                Vector3 heightFly = GetScreenPosition() + new Vector3(0f, UpDest, 0);
                moveEffect.Move(heightFly, TimeToUp);
                break;            
            case MinigamePrizeState.FlyUpPulseToBig:                
                // Each grow step goes a little larger than the last; onScaleFinish then switches
                // to the shrink step and back, so pulses alternate until the move finishes.
                multiplicatorScale += FRAME_BIG_SCALE_INCR;
                scaleEffect.Scale(new List<Vector3> {multiplicatorScale}, new List<float> {TimeToNone});
                MoveState = MinigamePrizeState.FlyUpWaitingBig;                
                break;            
            case MinigamePrizeState.FlyUpPulseToSmall:                
                scaleEffect.Scale(new List<Vector3> {FRAME_BIG_SCALE_1},new List<float> {TimeToDown});                
                MoveState = MinigamePrizeState.FlyUpWaitingSmall;
                break;            
            case MinigamePrizeState.FlyUpReady:
                if (OnFlyFinish != null)
                {
                    OnFlyFinish(this);
                }
                RootControl.OnUpdate -= OnFlyPulse;
                MoveState = MinigamePrizeState.Finish;
                break;
        }          
        
        if (PrizeCountText != null)
        {
            // The elapsed fraction of the rise times rewMax, capped at rewMax. With TimeToUp 3 and
            // rewMax 300, 1.5 s after the start it shows 150, and from 3 s on it shows 300. It
            // also writes on the tick that raises OnFlyFinish.
            var rolled = (100f / TimeToUp * (timeCounter - startTime) * rewMax) / 100;
            int text = (int)rolled;
            text = text > rewMax ? rewMax : text;           
            PrizeCountText.text = text.ToString();            
        }
    }

    public void OnFlyAndHideUpdate(object sender, EventArgs e)
    {
        // Each state acts once: it starts an effect and switches to a state that only onMoveFinish
        // or onFadeFinish advances, so the ticks in between do nothing.
        switch (MoveState)
        {
            case MinigamePrizeState.None:
                Vector3 screenPos = GetScreenPosition() + new Vector3(0f, DownDest, 0);
                // Starts the amount roll, grows the prize to 1.5 and moves it by DownDest, all at
                // once.
                PlayMoneyEffet(count);
                scaleEffect.Scale(new List<Vector3> { FRAME_BIG_SCALE_1_5 }, new List<float> { 0.3f });
                moveEffect.Move(screenPos, TimeToNone);                
                MoveState = MinigamePrizeState.FlyDownFast;
                break;
            case MinigamePrizeState.FlyDownFastReady:
                //Двигается вниз
                Vector3 destPointDown = GetScreenPosition() + new Vector3(0f, -5, 0);
                moveEffect.Move(destPointDown, TimeToDown);
                MoveState = MinigamePrizeState.FlyDownSlow;
                break;
            case MinigamePrizeState.FlyDownSlowReady:
                //Двигается вверх
                Vector3 pos = GetScreenPosition() + new Vector3(0f, UpDest, 0);
                // The fade and the rise run together; the fade end, not the move end, marks the
                // flight as done, since onMoveFinish ignores FlyUp.
                fadeEffect.AlphaShow(false, TimeToUp);
                moveEffect.Move(pos, TimeToUp);
                MoveState = MinigamePrizeState.FlyUp;
                break;
            case MinigamePrizeState.FlyUpReady:
                if (OnFlyFinish != null)
                {
                    OnFlyFinish(this);
                }
                RootControl.OnUpdate -= OnFlyAndHideUpdate;
                MoveState = MinigamePrizeState.Finish;
                break;
        }
    }

    private void onFadeFinish(object sender, EventArgs e)
    {
        if (MoveState == MinigamePrizeState.FlyUp)
            MoveState = MinigamePrizeState.FlyUpReady;
    }

    private void onScaleFinish(object sender, EventArgs e)
    {
        // Only the pulse path waits on scale ends; the scale started by FlyAndHide finishes in a
        // state not listed here and changes nothing.
        switch (MoveState)
        {
            case MinigamePrizeState.FlyUpWaitingBig:
                MoveState = MinigamePrizeState.FlyUpPulseToSmall;
                break;
            case MinigamePrizeState.FlyUpWaitingSmall:
                MoveState = MinigamePrizeState.FlyUpPulseToBig;
                break;
        }
    }

    private void onMoveFinish(object sender, EventArgs e)
    {
        // Advances the drop steps of FlyAndHide, and ends the pulse path in whichever pulse state
        // the rise completes.
        switch (MoveState)
        {
            case MinigamePrizeState.FlyDownFast:
                MoveState = MinigamePrizeState.FlyDownFastReady;
                break;
            case MinigamePrizeState.FlyDownSlow:
                MoveState = MinigamePrizeState.FlyDownSlowReady;
                break;
            case MinigamePrizeState.FlyUpPulseToBig:
            case MinigamePrizeState.FlyUpPulseToSmall:
            case MinigamePrizeState.FlyUpWaitingBig:
            case MinigamePrizeState.FlyUpWaitingSmall:
                MoveState = MinigamePrizeState.FlyUpReady;
                break;
        }    
    }

    private void PlayMoneyEffet(int moneyCount)
    {
        // Only for money awards: an empty label gets the amount directly, otherwise the roll
        // effect counts from 0 to the amount.
        if (PrizeCountText != null && moneyCount != -1)
        {
            if (string.IsNullOrEmpty(PrizeCountText.text))
            {
                PrizeCountText.text = moneyCount.ToString();
            }
            else
            {
                rollTextEffect.SetupTransition(0, moneyCount);
            }
        }
    }

    public void SetScale(Vector3 scale)
    {
        if (RootControl != null)
        {
            RootControl.transform.localScale = scale;
        }
    }

    #region Overrides of AGuiFrameSys

    public override void Dispose()
    {
        // Base teardown runs first; the handlers are then removed and OnFlyFinish cleared, so no
        // effect calls back into this frame and no subscriber is called after disposal.
        base.Dispose();
        PrizeImage = null;
        PrizeCountText = null;
        EffectColor = Color.clear;

        fadeEffect.OnFadeFinish -= onFadeFinish;
        fadeEffect = null;

        moveEffect.OnMoveFinish -= onMoveFinish;
        moveEffect = null;

        scaleEffect.OnScaleFinish -= onScaleFinish;
        scaleEffect = null;
        rollTextEffect = null;

        OnFlyFinish = null;
    }

    #endregion
}
