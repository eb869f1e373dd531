/*
 * Reads Exrate children into a table of currency conversion rates keyed by the from and to
 * currency pair. It then builds a Hashtable snapshot indexed "0", "1", … for callers that need
 * plain hashes. GetExrate returns null for a pair that is absent.
 */
using System.Collections;
using System.Collections.Generic;

class ExRate {
	public CurrencyType from;
	public CurrencyType to;
	public int rate;
}

class ExRateInfos {
	Hashtable exrateHt = new Hashtable();
	Dictionary<string, ExRate> exrates = new Dictionary<string, ExRate>();
	
	public ExRateInfos (INameValueCollection node) 
	{
		foreach(INameValueCollection item in node.GetChilds()) {
			if(item.Name == "Exrate") {
				int fromType = item.GetInt("from", 0);
				int toType = item.GetInt("to", 0);
				int rate = item.GetInt("rate", 0);
				// Missing attributes default to 0, so any entry lacking a positive from, to or
				// rate is skipped.
				if(fromType > 0 && toType > 0 && rate > 0) {
					ExRate exrate = new ExRate();
					exrate.from = (CurrencyType)fromType;
					exrate.to = (CurrencyType)toType;
					exrate.rate = rate;
					
					addRate(exrate);
				}
			}
		}
		
		// The snapshot is built after all parsing, so a later duplicate pair has already replaced
		// the earlier one. Index order follows the dictionary's enumeration.
		int ind = 0;
		exrateHt.Clear();
		foreach(ExRate exrate in exrates.Values) {
			Hashtable exrateHash = new Hashtable();
			exrateHash["from"] = exrate.from;
			exrateHash["to"] = exrate.to;
			exrateHash["rate"] = exrate.rate;
			exrateHt[ind.ToString()] = exrateHash;
			ind++;
		}
	}
	
	public Hashtable GetExrateHashCopy() {
		// A shallow copy: callers may change its keys freely, but the inner per-rate hashtables
		// are shared.
		return new Hashtable(exrateHt);
	}

	private void addRate(ExRate exrate) {
		string name = exrate.from.ToString() + "_" + exrate.to.ToString();
		exrates[name] = exrate;
	}
	
	public ExRate GetExrate(CurrencyType from, CurrencyType to) {
		string name = from.ToString() + "_" + to.ToString();
		if(exrates.ContainsKey(name)) {
			return exrates[name];
		}
		
		return null;
	}
}
