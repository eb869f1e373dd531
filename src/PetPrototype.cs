/*
 * Describes one pet kind as parsed from the pets JSON: its ability, upgrade prices as Money,
 * damages, level limit and lotto settings.
 */
using System;
using System.Collections.Generic;

[Serializable]
[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
internal class PetPrototype {
    public PetPrototype() {

    }
        
    public int ability { get; set; }

    public Dictionary<string, Money> upgradePrices { get; set; }

    public List<int> damages {get;set;}
    public string title { get; set; }
    public List<int> abilityChargeSteps { get; set; }

    public int lottoLevel { get; set; }
    public int maxLevel { get; set; }
    public object resourceName { get; set; }

    /// <summary>
    /// LottoLogic treats 100 as a pet given without a roll and 0 as a pet never offered.
    /// </summary>
    public int lottoChance { get; set; }
    public string description { get; set; }
    public string type { get; set; }
}
