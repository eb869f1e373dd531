using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Верхняя панелька в лобби
/// </summary>
internal class LobbyTopForm:GuiForm
{
  public LobbyTopForm(FormManager formManager, AppConfig config, PlayerPersistentData playerData)
    :base(formManager, null, playerData)
  { 
    this.config=config;
    // Counts are refreshed on every player data change, not only when the form is shown.
    playerData.OnChange+=playerData_OnChange;
    this.ignoreShowSound=true;
  }

  void playerData_OnChange(object sender, EventArgs e)
  {
    setData();
  }

  #region Свойства
  List<SelectLevelFrame> frames=new List<SelectLevelFrame>(); //рамки выбора уровней
  List<GuiControl> frameHolders=new List<GuiControl>(); //точки расположения рамок

  Button buyEnergyButton;  //кнопка покупки энергии
  Button buyDiamondsButton; //кнопка покупки алмазов
  Button settingsButton; //кнопка настроек

  TextMeshProUGUI energyText; //текущая энергия
  TextMeshProUGUI energyTimer; //текущее время до следующей энергии
  TextMeshProUGUI moneyGoldCountText; //количество золотых монет
  TextMeshProUGUI moneyStoneCountText; //количество платиновых монет
  TextMeshProUGUI diamondCountText; //количество алмазов

  /// <summary>
  /// Seconds until the next energy point, as last written to the timer text; used to detect a
  /// change.
  /// </summary>
  long energySec;

  AppConfig config;

  public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } } //сцена, для которой доступна форма


  public override FormType Type { get { return FormType.LobbyTopForm; } } //тип формы
  public override string PrefabName { get { return "LobbyTopForm"; } } //префаб формы
  #endregion //Свойства

  /// <summary>
  /// Инициализация объекта после загрузки сцены
  /// </summary>
  /// <param name="sceneRoot"></param>
  public override void Init(GameObject sceneRoot)
  {
    base.Init(sceneRoot);
    // Controls are looked up only when the base init produced both roots; otherwise every control
    // field stays null.
    if (Root == null || RootControl == null) return;
    InitControls();
  }

  /// <summary>
  /// Инициализация контролов
  /// </summary>
  public void InitControls()
  {
    GuiControl uiControl;
    //загружаем кнопку купить энергию
    uiControl=RootControl.Find("buyEnergyButton");
    // Each control is optional in the prefab; a missing one leaves its field null, and setData
    // checks each text field before writing to it.
    if (uiControl!=null)
    {
      buyEnergyButton=uiControl.GetComponent<Button>();
      buyEnergyButton.onClick.AddListener(OnBuyEnergyButtonClick);
    }

    //загружаем кнопку купить алмазы
    uiControl=RootControl.Find("buyDiamondsButton");
    if (uiControl!=null)
    {
      buyDiamondsButton=uiControl.GetComponent<Button>();
      buyDiamondsButton.onClick.AddListener(OnBuyDiamondsButtonClick);
    }

    uiControl=RootControl.Find("settingsButton");
    if (uiControl!=null)
    {
      settingsButton=uiControl.GetComponent<Button>();
      settingsButton.onClick.AddListener(onSettingsButtonClick);
    }

    //текущая энергия
    uiControl=RootControl.Find("energyText");
    if (uiControl!=null) energyText=uiControl.GetComponent<TextMeshProUGUI>();

    //время до следующей энергии
    uiControl=RootControl.Find("energyTimer");
    if (uiControl!=null) energyTimer=uiControl.GetComponent<TextMeshProUGUI>();

    //загружаем количество золотых монет
    uiControl=RootControl.Find("moneyGoldCountText");
    if (uiControl!=null) moneyGoldCountText=uiControl.GetComponent<TextMeshProUGUI>();

    //загружаем количество платиновых монет
    uiControl=RootControl.Find("moneyStoneCountText");
    if (uiControl!=null) moneyStoneCountText=uiControl.GetComponent<TextMeshProUGUI>();

    //загружаем количество алмазов
    uiControl=RootControl.Find("diamondCountText");
    if (uiControl!=null) diamondCountText=uiControl.GetComponent<TextMeshProUGUI>();

    //загружаем иконку золотой монеты
    uiControl=RootControl.Find("moneyGoldIcon");
    if (uiControl!=null)
    {
      Image uiImage=uiControl.GetComponent<Image>();
      // Icons are set from the item icon set by key, so they follow the same images used for these
      // items elsewhere.
      if(uiImage!=null) uiImage.sprite=formManager.GetItemIcon("money_1");
    }

    //загружаем иконку платиновой монеты
    uiControl=RootControl.Find("moneyStoneIcon");
    if (uiControl!=null)
    {
      Image uiImage=uiControl.GetComponent<Image>();
      if(uiImage!=null) uiImage.sprite=formManager.GetItemIcon("money_2");
    }

    //загружаем иконку алмазов
    uiControl=RootControl.Find("diamondIcon");
    if (uiControl!=null)
    {
      Image uiImage=uiControl.GetComponent<Image>();
      if(uiImage!=null) uiImage.sprite=formManager.GetItemIcon("diamond_up");
    }
    // The per-frame handler is attached only after all lookups have run, so every field it reads
    // has already been resolved.
    RootControl.OnUpdate+=RootControl_OnUpdate;
  }

  void RootControl_OnUpdate(object sender, EventArgs e)
  {
    // The timer is visible only while energy is below its maximum, and its text is rewritten only
    // when the restore time differs from the last value shown, so an unchanged value costs no
    // string work per frame.
    if(energyTimer==null) return;
    energyTimer.enabled=playerData.Energy<playerData.EnergyMax;
    if(energyTimer.enabled && energySec!=playerData.EnergyRestoreTime())
    {
      energySec=playerData.EnergyRestoreTime();
      // Adding the seconds to now and subtracting now again gives a span of about energySec
      // seconds, printed as minutes and seconds; for example, 75 seconds shows as "01:15".
      DateTime dt=DateTime.Now.AddSeconds(energySec);
      TimeSpan ts=dt-DateTime.Now;
      energyTimer.text=ts.Minutes.ToString("00")+":"+ts.Seconds.ToString("00");
    }
  }

  /// <summary>
  /// Обработчик клика по кнопке Купить энергию
  /// </summary>
  private void OnBuyEnergyButtonClick()
  {
    formManager.ShowForm(FormType.BuyEnergyForm);
  }

  /// <summary>
  /// Обработчик клика по кнопке Купить алмазы
  /// </summary>
  private void OnBuyDiamondsButtonClick()
  {
    formManager.ShowForm(FormType.BuyDiamondForm);
  }

  private void onSettingsButtonClick()
  {
    formManager.ShowForm(FormType.SettingsForm);
  }


  public override void Show()
  {
    // Texts are filled before the base shows the form, so it never appears with stale values.
    setData();
    base.Show();
  }

  private void setData()
  {
    // Player data may be null, since the base holds whatever the constructor was given; in that
    // case nothing is written.
    if(playerData!=null)
    {
      if(energyText!=null)energyText.text=playerData.Energy+"/"+playerData.EnergyMax;
      if(moneyGoldCountText!=null)moneyGoldCountText.text=playerData.MoneyGoldCount.ToString();
      // The stone coin text is filled from MoneyPlatinaCount.
      if(moneyStoneCountText!=null)moneyStoneCountText.text=playerData.MoneyPlatinaCount.ToString();
      if(diamondCountText!=null)diamondCountText.text=playerData.DiamondCount.ToString();
    }
  }

  /// <summary>
  /// Освобождение занятых ресурсов
  /// </summary>
  public override void Dispose()
  {
    // Only the two buy buttons have their listeners cleared here before all the references are
    // dropped.
    if (buyEnergyButton!=null) buyEnergyButton.onClick.RemoveAllListeners();
    if (buyDiamondsButton!=null) buyDiamondsButton.onClick.RemoveAllListeners();
    buyEnergyButton=null;
    buyDiamondsButton=null;
    settingsButton=null;
    energyText=null;
    moneyGoldCountText=null;
    moneyStoneCountText=null;
    diamondCountText=null;
    base.Dispose();
  }
}
