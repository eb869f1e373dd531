/*
 * Holds a boss's ability settings as three integer lists, plus integer codes for the ability
 * kinds. The parameterized constructor stores the caller's list references in place of the empty
 * default lists.
 */
using System.Collections.Generic;

class BossAbilityData
{
    public List<int> AbilityParameters = new List<int>();
    public List<int> AbilityChances = new List<int>();
    public List<int> AbilityPerOnecess = new List<int>();

    /// <summary>
    /// Ability kind codes, with zero meaning no ability.
    /// </summary>
    public const int BOSS_ABILITY_NONE = 0;
    public const int BOSS_ABILITY_CHANGE_GEM = 1;
    public const int BOSS_ABILITY_FREEZE_GEM = 2;
    public const int BOSS_ABILITY_JUMP_GEM = 3;


    public BossAbilityData(List<int> abilityParameters, List<int> abilityChances, List<int> abilityPerOnecess)
    {
        AbilityParameters = abilityParameters;
        AbilityChances = abilityChances;
        AbilityPerOnecess = abilityPerOnecess;
    }
    public BossAbilityData()
    {
    }
}
