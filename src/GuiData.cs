/*
 * Loads per-step tutorial layout and picks which tutorial step to start from. TutorialStateInfo
 * holds the layout and display options for one step. In Start, TutorialManager parses each
 * Tutorial XML node into one of these and keys it by its state. GetStateInfo looks that entry up
 * later. GetStartStateByLevel chooses a step from the player's current level, whether the player
 * is in a game, and whether the selected level matches the current one. It stores that step as the
 * current state, which SetState and GetCurrentState then write and read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


/// <summary>
/// Built from one Tutorial XML node. A vector that the node leaves out stays at zero.
/// </summary>
class TutorialStateInfo
{
    public TutorialState State = TutorialState.None;
    public Vector2 Position;
    public Vector2 Size;
    public Vector2 Anchor;
    public Vector2 CenterImagePos;
    public Vector2 TopTextPos;
    public Vector2 BottomTextPos;

    /// <summary>
    /// NextButtonActive defaults to true, both here and in the parser. The two image flags default
    /// to false.
    /// </summary>
    public bool NextButtonActive = true;
    public bool CenterImageActive;
    public bool TopImageActive;
    public string StoryTellerUniq;
    /// <summary>
    /// This is 1.3 when parsed from a node without storyTellerScale. An instance created directly
    /// starts at 0.
    /// </summary>
    public float StoryTellerScale;
}

class TutorialManager : IGameManager
{
    /// <summary>
    /// Filled once by InitTutorialSettings and keyed by the parsed State value.
    /// </summary>
    Dictionary<TutorialState, TutorialStateInfo> stateInfoList = new Dictionary<TutorialState, TutorialStateInfo>();
    /// <summary>
    /// Kept only until Start parses it.
    /// </summary>
    XmlNodeCollection tutorialSettings;
    PlayerPersistentData playerData;
    /// <summary>
    /// Stays None until GetStartStateByLevel or SetState assigns it.
    /// </summary>
    TutorialState state = TutorialState.None;

    /// <summary>
    /// Compared with playerData.CurrentLevel to decide whether an in-game step applies. It starts
    /// equal to that level, or at 0 without player data.
    /// </summary>
    int SelectedLevel = 0;

    /// <summary>
    /// playerData may be null. SelectedLevel then stays 0 and GetStartStateByLevel always returns
    /// None.
    /// </summary>
    public TutorialManager(XmlNodeCollection tutorialSettings, PlayerPersistentData playerData, ILogger logger)
        : base(logger)
    {
        this.tutorialSettings = tutorialSettings;

        this.playerData = playerData;
        if (playerData != null)
        {
            SelectedLevel = playerData.CurrentLevel;
        }
    }

    /// <summary>
    /// GetStateInfo finds nothing until this has run. Running it twice throws, because
    /// Dictionary.Add rejects a key that is already present.
    /// </summary>
    public override void Start()
    {
        InitTutorialSettings(tutorialSettings);
    }


    /// <summary>
    /// Private wrapper over the state field. Every method reads and writes the current state
    /// through it.
    /// </summary>
    TutorialState State
    {
        set
        {
            state = value;
        }

        get
        {
            return state;
        }
    }

    public TutorialStateInfo GetStateInfo(TutorialState state)
    {
       // Returns null for any state that had no Tutorial node.
       return stateInfoList != null && stateInfoList.ContainsKey(state) ? stateInfoList[state] : null;
    }

    public void SetSelectedLevel(int level)
    {
        // Stores level + 1, so a caller passing 2 matches CurrentLevel 3 in GetStartStateByLevel.
        this.SelectedLevel = level + 1;
    }

    private void InitTutorialSettings(XmlNodeCollection xml)
    {
        // Only children named Tutorial are read. Other children are skipped.
        foreach (INameValueCollection item in xml.GetChilds())
        {
            if (item.Name == "Tutorial")
            {
                // A node without State yields -1, cast to TutorialState as it stands. Two nodes
                // with the same State make the later Add throw an ArgumentException.
                int stateInt = item.GetInt("State", -1);

                float stateInfoPosX = 0f;
                float stateInfoPosY = 0f;
                string posValue = item.GetString("pos", String.Empty);
                // Each vector is a "x,y" pair. A missing value, a single component or a value that
                // fails to parse leaves that component at 0. Parsing uses the invariant culture.
                if (!String.IsNullOrEmpty(posValue))
                {
                    // Components past the second are ignored: "1,2,3" yields (1, 2).
                    string[] posStr = posValue.Split(new char[] { ',' });
                    if (posStr.Length > 1)
                    {
                        float.TryParse(posStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoPosX);
                        float.TryParse(posStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoPosY);
                    }
                }

                float stateInfoSizeX = 0f;
                float stateInfoSizeY = 0f;
                string sizeValue = item.GetString("size", String.Empty);
                if (!String.IsNullOrEmpty(sizeValue))
                {
                    string[] sizeStr = sizeValue.Split(new char[] { ',' });
                    if (sizeStr.Length > 1)
                    {
                        float.TryParse(sizeStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoSizeX);
                        float.TryParse(sizeStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoSizeY);
                    }
                }

                // Anchor, the two text positions and the center image position follow the same x,y
                // rules as pos.
                float stateInfoAnchorX = 0f;
                float stateInfoAnchorY = 0f;
                string anchorValue = item.GetString("anchor", String.Empty);
                if (!String.IsNullOrEmpty(anchorValue))
                {
                    string[] anchorStr = anchorValue.Split(new char[] { ',' });
                    if (anchorStr.Length > 1)
                    {
                        float.TryParse(anchorStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoAnchorX);
                        float.TryParse(anchorStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoAnchorY);
                    }
                }

                float stateInfoCenterImageX = 0f;
                float stateInfoCenterImageY = 0f;
                string centerImageValue = item.GetString("centerImagePos", String.Empty);
                if (!String.IsNullOrEmpty(centerImageValue))
                {
                    string[] centerImageStr = centerImageValue.Split(new char[] { ',' });
                    if (centerImageStr.Length > 1)
                    {
                        float.TryParse(centerImageStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoCenterImageX);
                        float.TryParse(centerImageStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoCenterImageY);
                    }
                }

                float stateInfoTopTextX = 0f;
                float stateInfoTopTextY = 0f;
                string topTextValue = item.GetString("topTextPos", String.Empty);
                if (!String.IsNullOrEmpty(topTextValue))
                {
                    string[] topTextStr = topTextValue.Split(new char[] { ',' });
                    if (topTextStr.Length > 1)
                    {
                        float.TryParse(topTextStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoTopTextX);
                        float.TryParse(topTextStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoTopTextY);
                    }
                }

                float stateInfoBottomTextX = 0f;
                float stateInfoBottomTextY = 0f;
                string bottomTextValue = item.GetString("bottomTextPos", String.Empty);
                if (!String.IsNullOrEmpty(bottomTextValue))
                {
                    string[] bottomTextStr = bottomTextValue.Split(new char[] { ',' });
                    if (bottomTextStr.Length > 1)
                    {
                        float.TryParse(bottomTextStr[0], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoBottomTextX);
                        float.TryParse(bottomTextStr[1], NumberStyles.Float, CultureInfo.InvariantCulture, out stateInfoBottomTextY);
                    }
                }

                // The values used when an attribute is absent: next button shown, center and top
                // images hidden, no story teller, scale 1.3.
                bool NextButtonActive = item.GetBool("nextButton", true);
                bool CenterImageActive = item.GetBool("centerImage", false);
                bool TopImageActive = item.GetBool("topImage", false);
                string StoryTellerUniq = item.GetString("storyTeller", String.Empty);
                float StoryTellerScale = item.GetFloat("storyTellerScale", 1.3f);

                TutorialStateInfo tsInfo = new TutorialStateInfo()
                {
                    State = (TutorialState)stateInt,
                    Position = new Vector2(stateInfoPosX, stateInfoPosY),
                    Size = new Vector2(stateInfoSizeX, stateInfoSizeY),
                    Anchor = new Vector2(stateInfoAnchorX, stateInfoAnchorY),
                    CenterImagePos = new Vector2(stateInfoCenterImageX, stateInfoCenterImageY),
                    TopTextPos = new Vector2(stateInfoTopTextX, stateInfoTopTextY),
                    BottomTextPos = new Vector2(stateInfoBottomTextX, stateInfoBottomTextY),
                    NextButtonActive = NextButtonActive,
                    CenterImageActive = CenterImageActive,
                    TopImageActive = TopImageActive,
                    StoryTellerUniq = StoryTellerUniq,
                    StoryTellerScale = StoryTellerScale
                };


                // Keyed by the same cast State, so GetStateInfo finds the entry by that value.
                stateInfoList.Add((TutorialState)stateInt, tsInfo);
            }
        }
    }

    /// <summary>
    /// Chooses the first tutorial step for the player's progress and stores it as the current
    /// state. A null player or a level above 10 gives None. A level with no case, such as 0, leaves
    /// the previous state unchanged and returns it.
    /// </summary>
    public TutorialState GetStartStateByLevel()
    {
        if (playerData == null)
        {
            State = TutorialState.None;
            return State;
        }

        if (playerData.CurrentLevel > 10)
        {
            State = TutorialState.None;
            return State;
        }

        switch (playerData.CurrentLevel)
        {
            // Levels 1 to 4 and 6 share a pattern. In a game, the step applies only when the
            // selected level is the current one. Outside a game, a separate opening step is used.
            case 1:
            {
                    if (playerData.InGame)
                    {
                        // Example: with CurrentLevel 1, SetSelectedLevel(0) gives 1, so the result
                        // is ClueHello. SetSelectedLevel(3) gives 4, so the result is None.
                        if (SelectedLevel != playerData.CurrentLevel)
                        {
                            State = TutorialState.None;
                        }
                        else
                        {
                            State = TutorialState.ClueHello;
                        }

                    }
                    else
                    {
                        State = TutorialState.BoukanHello;
                    }
                    break;
            }
            case 2:
            {
                    if (playerData.InGame)
                    {
                        if (SelectedLevel != playerData.CurrentLevel)
                        {
                            State = TutorialState.None;
                        }
                        else
                        {
                            State = TutorialState.HighlightGoals;
                        }
                    }
                    else
                    {
                        State = TutorialState.SeeClue;
                    }
                    break;
            }
            case 3:
            {
                    if (playerData.InGame)
                    {
                        if (SelectedLevel != playerData.CurrentLevel)
                        {
                            State = TutorialState.None;
                        }
                        else
                        {
                            State = TutorialState.RedAttackMessage;
                        }
                    }
                    else
                    {
                        State = TutorialState.ShowMap;
                    }
                    break;
            }
            case 4:
            {
                    if (playerData.InGame)
                    {
                        if (SelectedLevel != playerData.CurrentLevel)
                        {
                            State = TutorialState.None;
                        }
                        else
                        {
                            State = TutorialState.ShowGreenBomb;
                        }
                    }
                    else
                    {
                        State = TutorialState.ShowMap;
                    }
                    break;
            }
            // In a game nothing is shown. Outside a game, DailyGiftInfo applies only when
            // NeverGetBonus is set; otherwise State keeps its previous value.
            case 5:
            {
                    if (playerData.InGame)
                    {
                        State = TutorialState.None; 
                    }
                    else
                    {
                        if (playerData.NeverGetBonus)
                        {
                            State = TutorialState.DailyGiftInfo;
                        }
                    }
                    
                    break;
            }
            case 6:
            {
                    if (playerData.InGame)
                    {
                        if (SelectedLevel != playerData.CurrentLevel)
                        {
                            State = TutorialState.None;
                        }
                        else
                        {
                            State = TutorialState.SelectorMessage;
                        }
                    }
                    else
                    {
                        State = TutorialState.ShowMap;
                    }

                    break;
            }
            case 7:
            {
                if (playerData.InGame)
                {
                    State = TutorialState.None;
                }
                else
                {
                    // GoToBirdShop applies only when GetPetData returns a pet for PetType.Yellow
                    // and 1 and that pet's grade is still 1. Otherwise the result is ShowMap.
                    PetData petData = playerData.GetPetData(PetType.Yellow, 1);
                    if (petData != null && petData.PetGrade == 1)
                    {
                        State = TutorialState.GoToBirdShop;
                    }
                    else
                    {
                        State = TutorialState.ShowMap;
                    }
                }

                break;
            }
            // Levels 8 and 9 show nothing in a game and ShowMap outside one.
            case 8:
            {
                if (playerData.InGame)
                {
                    State = TutorialState.None;
                }
                else
                {
                    State = TutorialState.ShowMap;
                }

                break;
            }
            case 9:
            {
                if (playerData.InGame)
                {
                    State = TutorialState.None;
                }
                else
                {
                    State = TutorialState.ShowMap;
                }

                break;
            }
            // Outside a game, level 10 starts at BlockedWayWaitClick.
            case 10:
            {
                if (playerData.InGame)
                {
                    State = TutorialState.None;
                }
                else
				{
					State = TutorialState.BlockedWayWaitClick;
                }

                break;
            }               
        }
        // The same value is reported by GetCurrentState until SetState changes it.
        return State;
    }

    /// <summary>
    /// Sets any state directly. It is not checked against the loaded step entries.
    /// </summary>
    public void SetState(TutorialState curState)
    {
        State = curState;
    }

    public TutorialState GetCurrentState()
    {
        return State;
    }
}
