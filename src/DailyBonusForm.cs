/*
 * Shows a seven-day daily bonus window in the lobby and grants the current day's reward when the
 * window is closed. Init finds the buttons, effects, an arrows progress bar and seven day frames
 * in the loaded prefab. Show then fills them through updateData, using playerData.LastBonusId. The
 * reward week and the day within it are both derived from LastBonusId + 1, so
 * getCurrentDayInRange, getCurrentRangeBonuses and getCurrentDailyBonus must agree on that value.
 * HasBonus lets callers decide whether the window should appear, and closeForm records the reward,
 * hides the form and may hand over to the tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class DailyBonusForm : GuiForm
{
  /// <summary>
  /// Length of one reward week; the day frames, the progress bar and the week slicing in
  /// getCurrentRangeBonuses all use it.
  /// </summary>
  const int daysInRange = 7;
  Button cancelButton;
  Button takeButton;
  FadeSpriteEffect takeButtonGlow;
  GuiControl contentPanel;
  FadeSpriteEffect rootFadeEffect;
  MoveControlEffect contentMoveEffect;
  DailyBonuses dailyBonuses;
  TutorialManager tutorialManager;
  ILogger logger;
  ArrowsProgressBarFrame arrowsProgressBar;
  TextMeshProUGUI btnPrizeCount;
  Image btnPrizeIcon;
  List<DailyBonusFrame> dbFrames;
  public DailyBonusForm(FormManager formManager, PlayerPersistentData playerData,
                        DailyBonuses dailyBonuses, TutorialManager tutorialManager, LocalizationManager localizationManager, ILogger logger)
    : base(formManager, null, playerData)
  {
    this.dailyBonuses = dailyBonuses;
    this.tutorialManager = tutorialManager;
    this.logger = logger;
    this.localizationManager = localizationManager;
  }
    
  public override GuiSceneType Scene
  {
    get { return GuiSceneType.Lobby; }
  }
    
  public override FormType Type
  {
    get { return FormType.DailyBonusForm; }
  }
    
  public override String PrefabName
  {
    get { return "DailyBonusForm"; }
  }
    
  public override void Init(GameObject sceneRoot)
  {
    base.Init(sceneRoot);
    if (Root == null || RootControl == null)
      return;
    InitControls();
  }
    
  public void InitControls()
  {
    {
      GuiControl takeButtonGuiControl = RootControl.Find("TakeButton");
      if (takeButtonGuiControl != null)
      {
        takeButton = takeButtonGuiControl.GetComponent<UnityEngine.UI.Button>();
        // The take button and the cancel button below both run closeForm, so either one records
        // the current bonus.
        takeButton.onClick.AddListener(closeForm);
        btnPrizeCount = takeButtonGuiControl.Find("PrizeCount").GetComponent<TextMeshProUGUI>();
        btnPrizeIcon = takeButtonGuiControl.Find("PrizeIcon").GetComponent<Image>();
        GuiControl takeButtonGlowControl = takeButtonGuiControl.Find("highlightImage");
        if (takeButtonGlowControl != null)
        {
          takeButtonGlow = takeButtonGlowControl.GetComponent<FadeSpriteEffect>();
          // The glow starts hidden and is turned on only by ActivateTutorial.
          takeButtonGlow.gameObject.SetActive(false);
        }
      }
    }
    {
      GuiControl cancelButtonGuiControl = RootControl.Find("CancelButton");
      if (cancelButtonGuiControl != null)
      {
        cancelButton = cancelButtonGuiControl.GetComponent<UnityEngine.UI.Button>();
        cancelButton.onClick.AddListener(closeForm);
      }
    }
    rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();        
    contentPanel = RootControl.Find("Content");
    if (contentPanel != null)
    {
      contentMoveEffect = contentPanel.GetComponent<MoveControlEffect>();
    }
    GuiControl progressBarParent = RootControl.Find("ArrowsProgressBarHolder");
    arrowsProgressBar = new ArrowsProgressBarFrame(formManager);
    arrowsProgressBar.SetItemFrame(progressBarParent.transform);
    arrowsProgressBar.Enable();
    dbFrames = new List<DailyBonusFrame>();
    // Looks up children Day1 to Day7, and each frame gets the same 1-based day number as its child
    // name.
    for (int i = 1; i < daysInRange + 1; ++i)
    {
      GuiControl dayFrameParent = RootControl.Find("Day" + i);
      DailyBonusFrame dailyBonusFrame = new DailyBonusFrame(i, formManager, localizationManager);
      dailyBonusFrame.SetItemFrame(dayFrameParent.transform);
      dailyBonusFrame.Enable();
      dbFrames.Add(dailyBonusFrame);
    }
  }
  
  private void updateData()
  {
    try
    {
      int currentDayInRange = getCurrentDayInRange();
      // Progress is 1-based: day index 3 in the week shows four filled steps.
      arrowsProgressBar.SetProgress(currentDayInRange + 1);
      Money dailyBonus = getCurrentDailyBonus();
      // Only the first currency of each Money entry is shown, both on the button and in each day
      // frame.
      btnPrizeIcon.sprite = getCurrencyTypeSprite((CurrencyType)dailyBonus.types[0]);
      btnPrizeCount.text = dailyBonus.values[0].ToString();
      List<Money> daysRange = getCurrentRangeBonuses();
      for (int i = 0; i < dbFrames.Count; ++i)
      {
        DailyBonusFrame dbFrame = dbFrames[i];
        if (daysRange.Count > i)
        {
          dailyBonus = daysRange[i];
          Sprite icon = getCurrencyTypeSprite((CurrencyType)dailyBonus.types[0]);
          // The last argument is true for today and every earlier day of the week, for example
          // indexes 0 to 3 when currentDayInRange is 3.
          dbFrame.SetData(icon, dailyBonus.values[0], i <= currentDayInRange);
        }
        else
        {
          dbFrame.Disable();
        }
      }
    }
    catch (Exception e)
    {
      // Any failure while filling the controls is logged and not rethrown, so Show still completes
      // with whatever was set so far.
      logger.Send("DailyBonusForm->updateData: " + e.Message, e.StackTrace, ErrorLevel.error);
    }
  }

  private Sprite getCurrencyTypeSprite(CurrencyType ct)
  {
    Sprite iconSprite = null;
    switch (ct)
    {
      case CurrencyType.GOLD: iconSprite = formManager.GetItemIcon("money_1"); break;
      case CurrencyType.PLATINA: iconSprite = formManager.GetItemIcon("money_2"); break;
      case CurrencyType.EMERALD: iconSprite = formManager.GetItemIcon("diamond_up"); break;
      case CurrencyType.KEY: iconSprite = formManager.GetItemIcon("key_up"); break;
    }
    return iconSprite;
  }

  /// <summary>
  /// Decides whether a bonus is due. Before the first bonus it depends only on the tutorial flags.
  /// After that it compares whole-day numbers counted from midnight of DateTime.MinValue, so a
  /// bonus taken at 23:50 makes another one due at 00:10 the next day, even though only twenty
  /// minutes have passed.
  /// </summary>
  public bool HasBonus(bool fromTutorial)
  {
    if (playerData.NeverGetBonus)
      return fromTutorial || !playerData.WaitTutorialBonus; // если мы первый раз заходим в игру - бонус будет после обучения
    int todayDay = (int)(DateTime.Now - DateTime.MinValue).TotalDays;
    int bonusDay = (int)(playerData.LastBonusTime - DateTime.MinValue).TotalDays; //берем дату последнего бонуса, с которой ковыряемся дальше
    return todayDay > bonusDay;
  }
  
  /**
   * возвращает день, с которого начинается диапазон + день, в котором мы сейчас находимся
   */
  private int getCurrentDayInRange()
  {
    // Example: LastBonusId 9 gives day 10, and 10 % 7 = 3, the fourth day of the week.
    int day = playerData.LastBonusId + 1;
    return day % daysInRange;
  }
  
  private Money getCurrentDailyBonus()
  {
    // Indexes the current week with the same day-in-range value, so the week slice and the index
    // both come from the same LastBonusId.
    int dayInRange = getCurrentDayInRange();
    List<Money> daysRange = getCurrentRangeBonuses();
    return daysRange[dayInRange];
  }
  
  
  /**
   * возвращает бонусы из диапазона 
   */
  private List<Money> getCurrentRangeBonuses()
  {
    int startDay = 0;
    int lastTakenBonus = playerData.LastBonusId + 1;
    // Once the next bonus number reaches the end of the table, the last full week of the table is
    // used; for example, 28 days in total gives start day 21.
    if (lastTakenBonus >= dailyBonuses.GetTotalDays())
    {
      startDay = dailyBonuses.GetTotalDays() - daysInRange;
    }
    else
    {
      // Otherwise the week starts at the multiple of seven at or below the next bonus number: 10 /
      // 7 = 1, so the week is days 7 to 13.
      int numOfCompletedRanges = lastTakenBonus/daysInRange;
      startDay = numOfCompletedRanges*daysInRange;
    }
    List<Money> daysRange = new List<Money>();
    for (int i = 0; i < daysInRange; ++i)
    {
      daysRange.Add(dailyBonuses.GetDailyBonus(startDay+i));      
    }
    return daysRange;
  }
  //SHOW / HIDE
  void closeForm()
  {
    // Read before ReciveDailyBonus runs, so the tutorial check below sees the state from before
    // this bonus was recorded.
    bool InTutorial = playerData.NeverGetBonus;
    Money currentDailyBonus = getCurrentDailyBonus();
    // Grants the same bonus shown on the button, numbered one past the last taken bonus.
    playerData.ReciveDailyBonus(playerData.LastBonusId + 1, currentDailyBonus);
    formManager.PlaySound("click");
    formManager.HideForm(Type);
    // getCurrentDayInRange is evaluated again after the bonus call. A result of 0 means
    // LastBonusId + 1 is a multiple of seven, and then, outside the first-bonus case, the tutorial
    // moves to DailyGiftInfo2.
    if (getCurrentDayInRange() == 0 && !InTutorial)
    {
      tutorialManager.SetState(TutorialState.DailyGiftInfo2);
      formManager.ActivateTutorialOnForm(FormType.TutorialForm);
    }    
  }  
  
  public override void PlayShowAnimation()
  {
    if (rootFadeEffect != null)
    {
      rootFadeEffect.AlphaShow(true, 0.3f);
    }
    if (contentMoveEffect != null)
    {
      // The content starts 500 units above its rest position and slides down to zero over 0.3
      // seconds while the root fades in.
      contentPanel.transform.localPosition = new Vector3(0, 500, 0);
      contentMoveEffect.Move(Vector3.zero, 0.3f);
    }
  }

  public override void ResetShowAnimation()
  {
    // Puts the form in its final shown state at once: full alpha, motion stopped, content at rest.
    if (rootFadeEffect != null)
    {
      rootFadeEffect.SetAlpha(1);
    }
    if (contentMoveEffect != null)
    {
      contentMoveEffect.Stop();
      contentPanel.transform.localPosition = Vector3.zero;
    }
  }

  public override void ActivateTutorial(TutorialState tutorialState)
  {
    if (tutorialState == TutorialState.DailyGiftTomorrowClose)
    {
      enableTakeButtonGlow(true);
    }
  }
  
  void enableTakeButtonGlow(bool enable)
  {
    // Forms without a highlightImage child have no glow, so both enabling and disabling it do
    // nothing.
    if(takeButtonGlow == null)
      return;
    if(enable)
    {
      if(!takeButtonGlow.gameObject.activeSelf)
      {
        // The GameObject has to be active before the fade on it starts.
        takeButtonGlow.gameObject.SetActive(true);
      }
      takeButtonGlow.AlphaShow(true, 0.7f, -1);
    }
    else
    {
      if(takeButtonGlow.gameObject.activeSelf)
      {
        takeButtonGlow.gameObject.SetActive(false);
      }
    }
  }
  
  public override void Show()
  {
    base.Show();
    // The glow is cleared and the data refreshed on each show, so the form reflects the latest
    // LastBonusId every time it opens.
    enableTakeButtonGlow(false);
    updateData();    
  }
  
  public override void Hide()
  {
    base.Hide();
  }
  
  public override void Dispose()
  {
    base.Dispose();
    // Removes the button listeners added in InitControls and drops references; the progress bar
    // and day frames are not touched here.
    if (cancelButton != null)
    {
      cancelButton.onClick.RemoveAllListeners();
      cancelButton = null;
    }
    if (takeButton != null)
    {
      takeButton.onClick.RemoveAllListeners();
      takeButton = null;
    }
    contentPanel = null;
    rootFadeEffect = null;
    contentMoveEffect = null;
  }  
}
