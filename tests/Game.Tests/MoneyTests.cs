using Xunit;

// The currency rule behind every in-game purchase (BlockLevelForm, BuyEnergyForm check the
// balance with >= and then charge through RemoveMoneyByCurrencyType).
public class MoneyTests
{
	[Fact]
	public void RemoveMoneyByCurrencyType_ChargesAnExactBalanceAndRefusesMore()
	{
		var wallet = new Money();
		wallet.SetMoneyData(CurrencyType.EMERALD, 30);

		wallet.RemoveMoneyByCurrencyType(CurrencyType.EMERALD, 31);
		Assert.Equal(30, wallet.GetMoneyData(CurrencyType.EMERALD));

		wallet.RemoveMoneyByCurrencyType(CurrencyType.EMERALD, 30);
		Assert.Equal(0, wallet.GetMoneyData(CurrencyType.EMERALD));
	}
}
