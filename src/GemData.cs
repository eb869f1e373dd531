/*
 * Turns numeric board element descriptions into the string names used to look up sprites and
 * sounds. An element type is an int array: slot 0 is a color code from GemTypes, slot 1 is a gem
 * type or a numeric variant, and slot 2 is a bomb or cannon kind. getItemFullUniq is the main
 * entry point. For colored gems it joins the color, gem type and state parts with underscores,
 * while walls and level objects are named after the player's current Setting.
 */
using UnityEngine;

/// <summary>
/// Shared numeric codes. The switch cases in GemData use these values as plain literals, so case
/// 23, for example, is COLOR_LINK.
/// </summary>
internal class GemTypes
{
  public const int COLOR_NONE = 0;

  public const int COLOR_A = 1;

  public const int COLOR_B = 2;

  public const int COLOR_C = 3;

  public const int COLOR_D = 4;

  public const int COLOR_E = 5;

  public const int COLOR_DIAMOND = 6;

  public const int COLOR_KEY = 7;

  public const int COLOR_X = 8;

  public const int COLOR_BONUS = 9;

  public const int COLOR_MONEY_1 = 10;

  public const int COLOR_MONEY_2 = 11;

  public const int COLOR_CHANGE = 12;

  public const int COLOR_JUMP_GEM = 13;

  public const int COLOR_INFECTION = 14;

  public const int COLOR_LEVEL_OBJECT = 15;

  public const int COLOR_WALL = 16;

  public const int COLOR_CANNON = 17;

  public const int COLOR_RANDOM = 18;

  public const int COLOR_EMPTY_BLAZE = 19;

  public const int COLOR_EMPTY_FREEZE = 20;

  public const int COLOR_WIN_BOMB = 21;

  public const int COLOR_BACK = 22;

  public const int COLOR_LINK = 23;

  public const int COLOR_LOCK_TIMER_BOMB = 24;

  public const int COLOR_DYNAMITE = 25;

  public const int COLOR_DETONATOR = 26;

  public const int TYPE_DEFAULT = 1;

  public const int TYPE_BOMB = 2;

  public const int TYPE_SELECTOR = 3;

  public const int TYPE_MAGIC = 4;

  public const int TYPE_MOVES = 5;

  public const int BOMB_HORIZONTAL = 1;

  public const int BOMB_VERTICAL = 2;

  public const int BOMB_ROUND = 3;

  public const int BOMB_X = 4;

  public const int BOMB_DIAGONAL = 5;

  public const int CANNON_INFECTION = 1;

  public const int CANNON_X_BOMB = 2;

  public const int CANNON_PET_BOMB = 3;

  public const int CANNON_BOSS = 4;

  public const int CANNON_LINK_GEM = 5;

  public const int CANNON_RED_DYNAMITE = 6;

  public const int CANNON_BLUE_DYNAMITE = 7;

  public const int CANNON_STATE_DESTROED = 0;

  public const int CANNON_STATE_CHARGET = 1;

  public const int CANNON_FREEZE_TURNS = 1;

  public const int COLLECTED_GEMS_COUNT = 26;

  public const int BLAZE_HORIZONTAL = 1;

  public const int BLAZE_VERTICAL = 2;

  public const int PLAY_COLOR_COUNT = 5;

  /// <summary>
  /// Wall value that getTopWallUniq and getLeftWallUniq name with the "l" suffix instead of the
  /// number.
  /// </summary>
  public const int UNBREAKABLE_WALL_VALUE = 255;
}

internal class GemData
{
  private PlayerPersistentData playerData;

  public GemData(PlayerPersistentData playerData)
  {
    this.playerData = playerData;
  }

  /// <summary>
  /// Reads only slot 0. The five play colors give "a" to "e", and X, key, diamond and link get word
  /// names. Any other code returns an empty string.
  /// </summary>
  public string getColorPrefixByType(int[] type)
  {
    string result = string.Empty;
    switch (type[0])
    {
      case 1:
        result = "a";
        break;
      case 2:
        result = "b";
        break;
      case 3:
        result = "c";
        break;
      case 4:
        result = "d";
        break;
      case 5:
        result = "e";
        break;
      case 8:
        result = "x";
        break;
      case 7:
        result = "key";
        break;
      case 6:
        result = "diamond";
        break;
      case 23:
        result = "link";
        break;
      default:
        return string.Empty;
    }
    return result;
  }

  /// <summary>
  /// For colored gems and X, slot 1 maps to "base", "bomb" or "select"; other slot 1 values,
  /// including magic and moves, leave the part empty. Link is always "base" and ignores slot 1. An
  /// array shorter than two throws for colored codes.
  /// </summary>
  public string getGemTypePrefixByType(int[] type)
  {
    string result = string.Empty;
    switch (type[0])
    {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 8:
        switch (type[1])
        {
          case 1:
            result = "base";
            break;
          case 2:
            result = "bomb";
            break;
          case 3:
            result = "select";
            break;
        }

        break;
      case 23:
        result = "base";
        break;
    }
    return result;
  }

  /// <summary>
  /// Only codes that get a color prefix get a state, so every other code ends with no state part.
  /// </summary>
  public string getStatePrefixByType(int[] type, bool isSelected)
  {
    string result = string.Empty;
    switch (type[0])
    {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 6:
      case 7:
      case 8:
      case 23:
        result = !isSelected ? "up" : "over";
        break;
    }
    return result;
  }

  /// <summary>
  /// An icon exists only for bombs, where slot 1 equals 2. Slot 2 values 1 to 4 pick the icon, so a
  /// diagonal bomb (5) or any non-bomb gets an empty name.
  /// </summary>
  public string getIconNameByData(int[] type)
  {
    string result = string.Empty;
    switch (type[0])
    {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 8:
        int num = type[1];
        if (num != 2)
          break;
        switch (type[2])
        {
          case 1:
            result = "icon_horizontal";
            break;
          case 2:
            result = "icon_vertical";
            break;
          case 3:
            result = "icon_small_exp";
            break;
          case 4:
            result = "icon_big_exp";
            break;
        }

        break;
    }
    return result;
  }

  /// <summary>
  /// Freezing takes precedence over locking. An element with Freezed 2 gets "freeze_02" even if it
  /// is also locked, and zero freezes fall through to the lock check.
  /// </summary>
  public string getFreezeNameByData(BoardElementData gemData)
  {
    if (gemData.CanFreeze && gemData.Freezed > 0)
      return "freeze_0" + gemData.Freezed;
    if (gemData.CanLock && gemData.Locked)
      return "locked_01";
    return string.Empty;
  }

  /// <summary>
  /// For a colored gem, {1, 2, 3} unselected gives "a" + "_bomb" + "_up" = "a_bomb_up". A selected
  /// diamond {6} gives "diamond_over" because its gem type part is empty. Codes not listed here
  /// return an empty string.
  /// </summary>
  public string getItemFullUniq(int[] type, bool isSelected)
  {
    string result = string.Empty;
    switch (type[0])
    {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 6:
      case 7:
      case 8:
      case 23:
        string colorPrefix = getColorPrefixByType(type);
        string gemTypePrefix = getGemTypePrefixByType(type);
        string statePrefix = getStatePrefixByType(type, isSelected);
        result = colorPrefix;
        if (!string.IsNullOrEmpty(gemTypePrefix))
          result = result + "_" + gemTypePrefix;

        if (!string.IsNullOrEmpty(statePrefix))
          result = result + "_" + statePrefix;

        break;
      case 10:
        result = "money_1";
        break;
      case 11:
        result = "money_2";
        break;
      case 16:
        // Random.Range with ints excludes the upper bound, so each call picks variant 1, 2 or 3,
        // and repeated calls for the same wall can differ.
        result = "lvl_" + playerData.Setting + "_b_" + Random.Range(1, 4);
        break;
      case 9:
        // Pads slot 1 to two digits when it is below 10: {9, 5} gives "bonus_05", and {9, 12}
        // gives "bonus_12".
        result = "bonus_" + (type[1] < 10 ? "0" : string.Empty) + type[1];
        break;
      case 12:
        result = "change_" + (type[1] < 10 ? "0" : string.Empty) + type[1];
        break;
      case 13:
        result = "boss_01";
        break;
      case 14:
        result = "infection_01";
        break;
      case 17:
        // Uses slot 2, not slot 1, as the cannon's number.
        result = "cannon_0" + type[2];
        break;
      case 15:
        result = "lvl_" + playerData.Setting + "_f_" + type[1];
        break;
      case 18:
        result = "random";
        break;
      case 21:
        result = "step_gem";
        break;
      case 20:
        result = "null";
        break;
      case 24:
        result = "lock_timer_" + type[1];
        break;
    }
    return result;
  }

  /// <summary>
  /// With Setting s, TopWall 3 gives "lvl_s_h_3" and the unbreakable value 255 gives "lvl_s_h_l".
  /// The left wall follows the same rule with "v".
  /// </summary>
  public string getTopWallUniq(BoardElementData data)
  {
    string result = data.TopWall != 255 ? "lvl_" + playerData.Setting + "_h_" + data.TopWall : "lvl_" + playerData.Setting + "_h_l";
    return result;
  }

  public string getLeftWallUniq(BoardElementData data)
  {
    string result = data.LeftWall != 255 ? "lvl_" + playerData.Setting + "_v_" + data.LeftWall : "lvl_" + playerData.Setting + "_v_l";
    return result;
  }

  public string getBackUniq(int[] elementType)
  {
    string result = "ice_" + elementType[1];
    return result;
  }

  /// <summary>
  /// Relies on the color prefix, so a code without one yields just "_shield_up".
  /// </summary>
  public string getShieldUniq(int[] elementType)
  {
    string result = getColorPrefixByType(elementType) + "_shield_up";
    return result;
  }

  /// <summary>
  /// For play colors and level objects the fly sound depends on slot 1. Diamonds, both money types
  /// and keys get fixed sounds, and anything else, including X and link, returns an empty string.
  /// </summary>
  public string GetFlySoundUniq(int[] elementType)
  {
    string result = string.Empty;
    switch (elementType[0])
    {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 15:
        switch (elementType[1])
        {
          case 1:
            result = "gem_fly";
            break;
          case 2:
            result = "gem_bomb_fly";
            break;
          case 3:
            result = "gem_selector_fly";
            break;
        }

        break;
      case 6:
      case 10:
      case 11:
        result = "open_box";
        break;
      case 7:
        result = "get_key";
        break;
    }
    return result;
  }
}
