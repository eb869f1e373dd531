/*
 * Describes one pet: its type, subtype, grade, prototype and ability charge state. The grade is
 * 1-based and indexes the prototype's per-grade damage, charge-step and upgrade-price tables. It
 * also selects the view variant that goes into the bundle id. GetBrilliantsForUpgrade turns the
 * gold and platina shortfall for the next upgrade into a single brilliant amount.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

class PetData
{
    private int _petSubType;
    private int _petGrade;
    private PetPrototype _prototype;
    private bool _abilityCharged;
    private int _abilityCharge;
    private PetType _pType = PetType.Green;

    private const int MAX_PET_LEVEL = 20;

    public PetData(PetType pType, int petSubType, int petGrade, PetPrototype prototype)
    {
        _pType = pType;
        _petSubType = petSubType;
        _petGrade = petGrade;
        _prototype = prototype;
    }

    public int GetDamage()
    {
        // Grade must be at least 1; grade 1 reads index 0.
        return _prototype.damages[_petGrade - 1];
    }

    public int GetAbilityChargeSteps()
    {
        return _prototype.abilityChargeSteps[_petGrade - 1];
    }

    public Money GetNextUpgradePrice()
    {
        // Takes the values of upgradePrices in their enumeration order. Entry grade minus one is
        // the price of the next grade, and null is returned at grade 20 or past the end of the
        // table.
        List<Money> prices = new List<Money>(_prototype.upgradePrices.Values);
        if (prices.Count > _petGrade-1 && _petGrade < MAX_PET_LEVEL)
        {
            return prices[_petGrade-1];
        }
        return null;
    }

    public int GetBrilliantsForUpgrade(int userHasGold, int userHasPlatina)
    {
        Money money = GetNextUpgradePrice();
        // Needs a next price from GetNextUpgradePrice, which exists only below grade 20 and within
        // the price table.
        int goldNeed = Math.Max(0, money.GetMoneyData(CurrencyType.GOLD) - userHasGold);
        int platinaNeed = Math.Max(0, money.GetMoneyData(CurrencyType.PLATINA) - userHasPlatina);

        if (goldNeed > 0)
        {
            // The power result is truncated before scaling; for example, a shortfall of 1000 gives
            // 1000^0.74 ≈ 165.97 → 165 → 132. A shortfall of 1 gives 0.8 → 0, which is raised to
            // the minimum of 1.
            goldNeed = Math.Max(1, (int) (0.8*(int) Math.Pow(goldNeed, 0.74)));
        }

        if (platinaNeed > 0)
        {
            // For example, a shortfall of 10 gives 10^0.74 ≈ 5.50 → 5, so the cost is 15.
            platinaNeed = Math.Max(1, (int)(3 * (int)Math.Pow(platinaNeed, 0.74)));
        }
        return goldNeed + platinaNeed;
    }

    public PetType PetType
    {
        get { return _pType; }
    }

    public int PetSubType
    {
        get { return _petSubType; }
        set { _petSubType = value; }
    }

    public int PetGrade
    {
        get { return _petGrade; }
        set { _petGrade = value; }
    }

    public AbilityType PetAbility
    {
        get { return (AbilityType)_prototype.ability; }
    }

    public int MaxPetLevel
    {
        get { return MAX_PET_LEVEL; }
    }

    public int PetView
    {
        // Integer division gives grades 1–4 view 1, grades 5–9 view 2, and grade 20 view 5.
        get { return _petGrade/5 + 1; }
    }

    public string GetUniqId()
    {
        // String formatting writes the enum's name, so a Green pet with subtype 2 at grade 3 gives
        // Green_2_1.
        return string.Format("{0}_{1}_{2}", _pType, _petSubType, PetView);
    }

    public int[] GetGemTypeFromPetAbility()
    {
        // Slot 0 holds the pet type. Slots 1 and 2 are set by the ability, with Selector setting
        // only slot 1 and any other ability leaving both at 0.
        int[] gemType = new int[3];
        gemType[0] = (int)this.PetType;
        switch (this.PetAbility)
        {
            case AbilityType.BombVertical:
                gemType[1] = 2;
                gemType[2] = 2;
                break;
            case AbilityType.BombHorizontal:
                gemType[1] = 2;
                gemType[2] = 1;
                break;
            case AbilityType.BombRound:
                gemType[1] = 2;
                gemType[2] = 3;
                break;
            case AbilityType.Selector:
                gemType[1] = 3;

                break;
        }
        return gemType;
    }

    public PetPrototype Prototype
    {
        get { return _prototype; }
    }

    public bool AbilityCharged
    {
        get { return _abilityCharged; }
        set { _abilityCharged = value; }
    }

    public int AbilityCharge
    {
        get { return _abilityCharge; }
        set { _abilityCharge = value; }
    }
}
