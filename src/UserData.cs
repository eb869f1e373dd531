/*
 * User record exchanged with the server: levels, energy values, bonus data, pets keyed by string
 * id, and money. energyTime is in epoch seconds, and PlayerPersistentData reads it and advances it
 * as energy regenerates.
 */
using System.Collections.Generic;
using System.Reflection;
using System;

[Obfuscation( Exclude = true, ApplyToMembers = true )] 
class UserData
{
    public int lastBonusTime { get; set; }
    public bool isAdmin { get; set; }
    public int friendEnergyTimeout { get; set; }
    public long energyTime { get; set; }
    public int levelMin { get; set; }
    public int energyMin { get; set; }
    public int gameDifficult { get; set; }
    public int energyCurrent { get; set; }
    public int levelCurrent { get; set; }
    public int lastLogin { get; set; }
    public int regTime { get; set; }
    public int energyMax { get; set; }
    public Dictionary< String, PetServerData > pets { get; set; }
    public int lastBonusId { get; set; }
    public int levelMax { get; set; }
    public Money money { get; set; }
}
