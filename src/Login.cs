/*
 * Holds the player's account, progress and settings as LocalDataStorage serializes them to and
 * from JSON for PlayerPrefs and the server, so property names are the JSON keys.
 */
using System;
using System.Collections.Generic;

[Serializable] 
[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
class Login {
    /// <summary>
    /// notification starts true, so JSON without that key leaves it enabled.
    /// </summary>
    public Login() {
        notification = true;
    }
    public string id { get; set; }
    public PetPrototypesServerCollection prototypes { get; set; }

    public List<int> socials { get; set; }
    public string uid { get; set; }
    public string localuid { get; set; }

    public string extUid { get; set; }

    public UserData user { get; set; }

    public List<int> brilliants { get; set; }

    public bool sound { get; set; }
    public bool music { get; set; }
    public bool notification { get; set; }

    public DateTime loginDate { get; set; }
    public DateTime nextDay { get; set; }
    public int rateFormShowCount { get; set; }
    public bool isRateFormShowToday { get; set; }

    public int language { get; set; }

    public DateTime lastBonusTime { get; set; }
}
