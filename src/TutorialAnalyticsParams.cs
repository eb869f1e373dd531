/*
 * Tutorial analytics steps, explicitly numbered from Test at -1 to EndLevel7 at 13;
 * IAnalyticsSystem.TutorialEventSend takes one of them.
 */
using UnityEngine;

public enum TutorialAnalyticsParams //все параметры когда кол-во уровня до =0
{
    Test = -1,
    None = 0,
    InitClient = 1,
    ReourceBundleLoadSuccess = 2,
    ShowLevelsMap = 3,

    TryStartLevel_1 = 4,
    EndLevel1 = 5,
    EndLevel2 = 6,
    EndLevel3 = 7,
    EndLevel4 = 8,
    EndLevel5 = 9,
    /// <summary>
    /// Pet steps take numbers inside the sequence, so EndLevel6 is 11.
    /// </summary>
    GetPetAward = 10,
    EndLevel6 = 11,
    UpgradePet = 12,
    EndLevel7 = 13
}
