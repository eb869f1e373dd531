/// <summary>
/// Maps a lottery award type to a short text name through a static method; pets, brilliants, the
/// two money types and both energy types have their own names, and any other value falls back to
/// "unkonown".
/// </summary>
class LotteryAwardAnalyticNames {
    public LotteryAwardAnalyticNames() {

    }

    public static string getNameAwardByType(LotteryAwardType type) {
        switch (type) {
            case LotteryAwardType.PET: {
                return "pet";
            }
            case LotteryAwardType.BRILLIANT: {
                return "brilliant";
            }
            case LotteryAwardType.MONEY_1: {
                return "gold";
            }
            case LotteryAwardType.MONEY_2: {
                return "platina";
            }
            case LotteryAwardType.ENERGY: {
                return "energy";
            }
            case LotteryAwardType.ENERGY_EXTENSION: {
                return "energy_extansion";
            }
        }

        return "unkonown";
    }
}
