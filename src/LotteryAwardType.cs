/// <summary>
/// Award kinds numbered 1 to 6, so zero matches no named member.
/// </summary>
internal enum LotteryAwardType : int
{
    PET = 1,
    BRILLIANT = 2,
    MONEY_1 = 3,
    MONEY_2 = 4,
    ENERGY = 5,
    ENERGY_EXTENSION = 6
}
