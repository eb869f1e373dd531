/*
 * Declares two internal enums; FlyingFrameState sets None to -1, so Gold through Stop take values
 * zero to four.
 */
using System.Resources;
using UnityEngine;

internal enum FlyingFrameState
{
    None = -1,
    Gold,
    Platina,
    Diamond,
    Key,
    Stop
}
internal enum FormType
{
    /// <summary>
    /// Zero, so an unassigned FormType field defaults to None.
    /// </summary>
    None,
    Location,
    LobbySelectLevelForm,
    StartLevelForm,
    MessageBox,
    MinigameForm,
    PetNestForm,
    LobbyTopForm,
    LevelGoalsForm,
    ResultLevelForm,
    EndMoveForm,
    BirdShopForm,
    BirdUpgradeForm,
    JackpotForm,
    BuyDiamondForm,
    NotEnoughForm,
    BuyEnergyForm,
    SettingsForm,
    FacebookLoginForm,
    BlockLevelForm,
    TutorialForm,
    FriendFormInfo,
    RateAppForm,
    DiscountForm,
    RouletteForm,
    BirdInfoForm,
    DailyBonusForm
}
