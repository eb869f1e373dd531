/*
 * Keeps amounts per currency as two parallel lists, where types[i] is a currency code and
 * values[i] its amount, so both lists must stay the same length. SetMoneyData and AddMoney append
 * a missing currency to both lists together. GetMoneyData and HasMoney treat a missing currency as
 * zero, while the removal methods look it up by index and throw when it is absent.
 */
using System.Collections.Generic;

[System.Serializable]
[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = true)]
internal class Money {
    public List<int> types { get; set; }
    public List<int> values { get; set; }

    public Money() {
        this.types = new List<int>();
        this.values = new List<int>();
    }

    public int GetMoneyData(CurrencyType ctype) {
        int index = this.types.IndexOf((int)ctype);
        return index > -1 ? this.values[index] : 0;        
    }

    /// <summary>
    /// Adds a zero slot for a new currency and then overwrites it, so the value is replaced, not
    /// added.
    /// </summary>
    public void SetMoneyData(CurrencyType ctype, int value) {
        if (!this.types.Contains((int)ctype)) {
            this.types.Add((int)ctype);
            this.values.Add(0);
        }
        int index = this.types.IndexOf((int)ctype);
        this.values[index] = value;
    }

    /// <summary>
    /// Subtracts only when the balance covers the amount, so an exact balance goes to zero. Throws if
    /// the currency is missing.
    /// </summary>
    public void RemoveMoneyByCurrencyType(CurrencyType ctype, int value) {
        int index = this.types.IndexOf((int)ctype);
        if (this.values[index] >= value)
            this.values[index] -= value;
    }

    //return true if values >= values of m
    public bool HasMoney(Money m) {
        for (int i = 0; i < m.types.Count; i++) {
            int ctype = m.types[i];
            if (this.types.Contains(ctype)) {
                int has = this.values[this.types.IndexOf(ctype)];
                if (has < m.values[i]) {
                    return false;
                }
            } else {
                // A missing currency counts as zero, so only a positive demand for it fails.
                if (m.values[i] > 0)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Subtracts each amount without checking the balance, so values can go negative; a currency
    /// missing here throws after earlier currencies in m were already subtracted.
    /// </summary>
    public void RemoveMoney(Money m) {
        for (int i = 0; i < m.types.Count; i++) {
            int ctype = m.types[i];
            this.values[this.types.IndexOf(ctype)] -= m.values[i];
        }
    }

    public void AddMoney(Money m) {
        for (int i = 0; i < m.types.Count; i++) {
            int ctype = m.types[i];
            if (this.types.Contains(ctype)) {
                this.values[this.types.IndexOf(ctype)] += m.values[i];
            } else {
                this.types.Add(ctype);
                this.values.Add(m.values[i]);
            }
        }
    }
}
