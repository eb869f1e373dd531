/*
 * Builds per-level prize tables from the lotto rewards XML and spends one key per draw to give the
 * player a prize. Pet prizes come from prototypes the player lacks and whose lotto level has been
 * reached; the level tables add money prizes and, depending on the player's energy, energy prizes.
 * A draw picks candidates uniformly, keeps the first that passes its own chance roll, then deducts
 * the key and applies the prize.
 */
using System;
using System.Collections.Generic;

internal class LottoLogic {
    internal class LevelAwardPack {
        public List<ILotteryAward> baseAwards = new List<ILotteryAward>();
        public ILotteryAward energyAward;
        public ILotteryAward energyExtensionAward;
        public int keyPrice;       
    }

    /// <summary>
    /// Static, so every LottoLogic shares it: a later construction overwrites entries for the
    /// levels its XML lists and leaves the rest.
    /// </summary>
    private static Dictionary<int, LevelAwardPack> levelAwards = new Dictionary<int, LevelAwardPack>();
    private PlayerPersistentData player;
    private LocalDataStorage storage;
    private PetPrototypesServerCollection petPrototypes;
    private Random random = new Random();

    public LottoLogic(PlayerPersistentData player, PetPrototypesServerCollection petPrototypes, LocalDataStorage storage, XmlNodeCollection xml) {
        this.player = player;
        this.storage = storage;
        this.petPrototypes = petPrototypes;        

        // Only Reward children count, each keyed by its Level, and a duplicate Level replaces the
        // earlier pack. A prize is kept only when both its amount and chance are above zero;
        // amounts and chances are narrowed to short and byte, so they must fit those ranges.
        foreach (INameValueCollection node in xml.GetChilds()) {
            if (node.Name == "Reward") {
                int level = node.GetInt("Level");
                LevelAwardPack tmp = new LevelAwardPack();                
                                
                levelAwards[level] = tmp;

                tmp.keyPrice = node.GetInt("keyPrice", 0);
                int gold = node.GetInt("gold", 0);
                int goldChance = node.GetInt("goldChance", 0);                

                if ((gold > 0) && (goldChance > 0))
                    tmp.baseAwards.Add(new MoneyAward((short)gold, CurrencyType.GOLD, (byte)goldChance));

                int platina = node.GetInt("platina", 0);
                int platinaChance = node.GetInt("platinaChance", 0);

                if ((platina > 0) && (platinaChance > 0))
                    tmp.baseAwards.Add(new MoneyAward((short)platina, CurrencyType.PLATINA, (byte)platinaChance));

                int emerald = node.GetInt("emerald", 0);
                int emeraldChance = node.GetInt("emeraldChance", 0);

                if ((emerald > 0) && (emeraldChance > 0))
                    tmp.baseAwards.Add(new MoneyAward((short)emerald, CurrencyType.EMERALD, (byte)emeraldChance));

                int energy = node.GetInt("energy", 0);                
                int engChance = node.GetInt("energychance", 0);

                if ((energy > 0) && (engChance > 0))
                    tmp.energyAward = new EnergyAward((byte)energy, (byte)engChance);

                int energyExtension = node.GetInt("energyExtension", 0);
                int engExtChance = node.GetInt("energyExtensionChance", 0);
                if ((energyExtension > 0) && engExtChance > 0)
                    tmp.energyExtensionAward = new EnergyExtensionAward((byte)energyExtension, (byte)engExtChance);
            }
        }        
    }

    /// <summary>
    /// laneIndex is the current level minus one, except that level 1 stays 1: level 5 uses table 4,
    /// while levels 1 and 2 both use table 1. With no keys nothing is drawn and null is returned.
    /// </summary>
    public ILotteryAward PlayLotto(int index) {
        int laneIndex = player.CurrentLevel;
        if (laneIndex > 1) {
            laneIndex--;
        }
        BoardData board = new BoardData(storage);
        board.SetBoardData(laneIndex, player);
        int keys = player.KeysCount;
        if (keys < 1) {
            return null;
        }

        ILotteryAward award = null;
        List<ILotteryAward> uniqAwards = new List<ILotteryAward>();
        List<PetPrototype> pets = new List<PetPrototype>(petPrototypes.pets.Values);
        for (int i = 0; i < pets.Count; i++) {
            PetPrototype pp = pets[i];
            PetType type;
            int level;
            player.GetLogicPetType(pp.type, out type, out level);
            // A pet qualifies when its lotto level is reached, its chance is positive and the
            // player lacks it. A chance of 100 makes it the prize outright and skips the level
            // table; with several such pets the last one in prototype order wins.
            if ((pp.lottoLevel <= laneIndex) && (pp.lottoChance > 0) && (player.GetPetData(type, level) == null)) {
                ILotteryAward ret = getPetAward(pp);
                if (pp.lottoChance == 100) {
                    award = ret;
                } else {
                    uniqAwards.Add(ret);
                }
            }
        }

        if (award == null) {
            // Throws KeyNotFoundException when the rewards XML had no Reward for this table.
            LevelAwardPack pack = levelAwards[laneIndex];
            uniqAwards.AddRange(pack.baseAwards);                

            award = getEnergyAward(player, pack);
            if (award != null) {
                uniqAwards.Add(award);
            }

            award = getEnergyExtensionAward(player, pack);
            if (award != null) {
                uniqAwards.Add(award);
            }

            award = null;

            if (uniqAwards.Count == 0) {
                return null;
            }
            // A lone candidate is taken without a chance roll. Otherwise the loop draws uniformly
            // and draws again until a candidate passes checkChance; since even a chance of 0
            // passes on 1 value in 100, the loop ends.
            if (uniqAwards.Count == 1) {
                award = uniqAwards[0];
            } else {
                for (;award == null;) {
                    int nextIndex = random.Next(uniqAwards.Count);
                    award = uniqAwards[nextIndex];
                    if (!award.checkChance()) {
                        award = null;
                    }
                }
            }
        }       

        if (award == null) {
            return null;
        }
        
        // The key is removed only once a prize has been chosen, and before the prize is applied.
        Money m = new Money();
        m.SetMoneyData(CurrencyType.KEY, 1);
        player.RemoveMoney(m);
        award.GiveAward(player);
        return award;
    }
    private ILotteryAward getEnergyAward(PlayerPersistentData player, LevelAwardPack level) {
        // Offered only at half the cap or below, by integer division: with a cap of 51, energy 25
        // qualifies and 26 does not.
        if (player.Energy > player.EnergyMax / 2) {
            return null;
        }
        return level.energyAward;
    }

    private ILotteryAward getEnergyExtensionAward(PlayerPersistentData player, LevelAwardPack level) {
        // Dropped once the cap reaches 100, the same limit EnergyExtensionAward applies.
        if (player.EnergyMax >= 100) {
            return null;
        }
        return level.energyExtensionAward;
    }

    private ILotteryAward getPetAward(PetPrototype petPrototype) {
        return new PetAward(petPrototype, petPrototype.lottoChance);
    }
}
