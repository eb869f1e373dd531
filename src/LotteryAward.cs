/*
 * Defines lottery prizes that each carry a result type and a percent chance and apply themselves
 * to a PlayerPersistentData. LottoLogic rolls checkChance to pick one, then calls GiveAward and
 * hands the award back for Jackpot and Prize to be read. Money and energy awards randomize their
 * amount inside GiveAward, so their Prize and Jackpot only mean something after that call.
 */
using System;

abstract class AbstractAward: ILotteryAward {
    private int _resultType;
    private int _chance;

    public AbstractAward(int resultType, int chance) {
        this._resultType = resultType;
        this._chance = chance;
    }

    public int resultType {
        get {
            return this._resultType;
        }
    }

    /// <summary>
    /// Next(100) yields 0 to 99 and the test is inclusive, so a chance of 30 passes on 31 of the
    /// 100 values and a chance of 99 or more always passes.
    /// </summary>
    public bool checkChance() {
        return new System.Random().Next(100) <= this._chance;
    }

    public virtual void GiveAward(PlayerPersistentData player) {
    }

    public virtual bool Jackpot() {
        return false;
    }

    public virtual int Prize {get; private set;}
}

class MoneyAward:AbstractAward {
    private int _prizeType;
    private short _prize;
    private short _resultPrize;

    /// <summary>
    /// EMERALD maps to result type 2, any other currency to its enum value plus 2.
    /// </summary>
    public MoneyAward(short prize, CurrencyType type, byte chance): base((byte)(type == CurrencyType.EMERALD ? 2 :(int)type + 2), chance) {
        this._prizeType = (int)type;
        this._prize = prize;
    }

    public CurrencyType PrizeType {
        get {
            return (CurrencyType)this._prizeType;
        }
    }

    public override int Prize {
        get {
            return this._resultPrize;
        }
    }

    override public void GiveAward(PlayerPersistentData player) {
        // Currency code 3 rounds to 1 with a minimum of 1 and an average of prize/10; code 2
        // rounds to 5; others round to 10; all codes but 3 use a minimum of 10 and an average of
        // prize/5. The jackpot chance is 5% for codes 2 and 3, 10% otherwise.
        int roundValue = this._prizeType == 3 ? 1 : (this._prizeType == 2 ? 5 : 10);        
        double jackpotChance = this._prizeType == 3 ? 0.05 : (this._prizeType == 2 ? 0.05 : 0.1);        
        int minValue = this._prizeType == 3 ? 1 : 10;     
        double avg = this._prize / (this._prizeType == 3 ? 10.0 : 5.0);
       
        // A jackpot pays the full prize; otherwise avg is scaled into the range above 0.25 up to
        // 1.25 of itself, truncated down to a multiple of roundValue and raised to minValue. For
        // prize 100 on a rounding of 10, avg is 20: r = 0 gives 25, truncated to 20; r = 0.9 gives
        // 7, truncated to 0 and raised to 10.
        this._resultPrize = (new System.Random().NextDouble() < jackpotChance) ? 
                                this._prize : (short)Math.Max(minValue, roundValue * (int)((avg + (0.25 - new System.Random().NextDouble()) * avg) / roundValue));
        
        Money win = new Money();
        win.SetMoneyData(this.PrizeType, this.Prize);
        player.AddMoney(win);
    }

    override public bool Jackpot() {
        return this._prize == this._resultPrize;
    }
}

class EnergyAward: AbstractAward {
    private byte _prize;
    
    public EnergyAward(byte prize, byte chance): base((int)LotteryAwardType.ENERGY, chance) {
        this._prize = prize;        
    }

    /// <summary>
    /// Declared without override, so it hides AbstractAward.Prize; Jackpot and code holding an
    /// EnergyAward reference read this one.
    /// </summary>
    public int Prize {get; private set;}

    /// <summary>
    /// Pays the full prize 10% of the time, otherwise from avg up to just under 1.5 avg, at least
    /// 1: prize 20 gives avg 4 and a result of 4 or 5. syncEnergy runs before Energy is read so the
    /// addition starts from the current value.
    /// </summary>
    override public void GiveAward(PlayerPersistentData player) {
        double avg = this._prize / 5.0;
        short prize = (new System.Random().NextDouble() < 0.1) ?
                                this._prize : (short)Math.Max(1, (int)(avg + 0.5 * new System.Random().NextDouble() * avg));
        player.syncEnergy();
        int playerEnergy = player.Energy;
        player.SetEnergy(playerEnergy + prize);
        this.Prize = prize;
    }

    override public bool Jackpot() {
        return this.Prize == this._prize;
    }
}

class EnergyExtensionAward : AbstractAward {
    private byte _prize;

    public EnergyExtensionAward(byte prize, byte chance) : base((int)LotteryAwardType.ENERGY_EXTENSION, chance) {
        this._prize = prize;
    }

    public int Prize { 
        get {
            return this._prize;
        }
    }

    override public void GiveAward(PlayerPersistentData player) {
        // Raises the energy cap by the prize but never above 100: a cap of 95 plus 10 becomes 100.
        player.SetEnergyMax(Math.Min(player.EnergyMax + this._prize, 100));
        
    }

    override public bool Jackpot() {
        return true;
    }
}

class PetAward:AbstractAward {
    private PetPrototype _pet;
    
    public PetAward(PetPrototype pet, int chance): base((int)LotteryAwardType.PET, chance) {
        this._pet = pet;
    }

    public PetData Prize {get; private set;}

    override public void GiveAward(PlayerPersistentData player) {
        PetType type;
        int level;
        // The prototype's type string is mapped to a logic pet type and level; one pet is added
        // and its resulting data becomes the Prize.
        player.GetLogicPetType(this._pet.type, out type, out level);
        player.AddPet(type, level, 1);
        this.Prize = player.GetPetData(type, level);
    }

    override public bool Jackpot() {
        return true;
    }

}
