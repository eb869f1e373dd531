/// <summary>
/// Roulette rewards with explicit values, from star at 0 through energy at 5.
/// </summary>
public enum RouletteReward
{
    star = 0,
    gold = 1,
    platina = 2,
    emerald = 3,
    key = 4,
    energy = 5
}
