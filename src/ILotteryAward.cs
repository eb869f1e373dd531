/// <summary>
/// Lottery award contract with chance and jackpot checks, player awarding, and Prize and resultType
/// values.
/// </summary>
internal interface ILotteryAward
{
    bool checkChance();
    void GiveAward(PlayerPersistentData player);
    bool Jackpot();

    int Prize { get; }
    int resultType { get; }
}
