/*
 * Parses each DailyBonus child of a config node into a Money reward keyed by its day number and
 * counts the entries. Days with no entry return an empty Money instead of failing.
 */
using System.Collections.Generic;

internal class DailyBonuses {
	private Dictionary<int, Money> dailyBonuses;
	private int totalDays;

	public DailyBonuses (INameValueCollection node)
	{
		dailyBonuses = new Dictionary<int, Money>();
		foreach (INameValueCollection item in node.GetChilds()) {
			if(item.Name == "DailyBonus"){
				int day = item.GetInt("day", 0);
				Money m = new Money();
				INameValueCollection mNode = item.GetChild("Money");
				// Without a Money child, the day still gets an entry holding a default Money.
				if(mNode != null){
					int ccyType = (int) mNode.GetInt("CurrencyType", 0);
					int countAmount = (int) mNode.GetInt("Count", 0);
					m.SetMoneyData((CurrencyType)ccyType, countAmount);
				}
				// A repeated day replaces the earlier reward but still increments totalDays, so
				// the count can exceed the number of distinct days.
				dailyBonuses[day] = m;
				totalDays++;
			}
		}
	}

	public int GetTotalDays(){
		return totalDays;
	}

	public Money GetDailyBonus(int dayNum){
		return dailyBonuses.ContainsKey(dayNum) ? dailyBonuses [dayNum] : new Money();
	}
}
