/// <summary>
/// Hashtable readers that return defValue when the key is missing. The int and long overloads unbox
/// the stored value as a double before converting, so they need a stored double; the generic
/// overload casts straight to T.
/// </summary>
public static class Extensions
{
    public static T TryGet<T>(this System.Collections.Hashtable ht, string name, T defValue)
    {
        if (ht.ContainsKey(name))
            return (T)ht[name];
        else
            return defValue;
    }

    public static int TryGet(this System.Collections.Hashtable ht, string name, int defValue)
    {
        if (ht.ContainsKey(name))
            return (int)((double)ht[name]);
        else
            return defValue;
    }

    public static long TryGet(this System.Collections.Hashtable ht, string name, long defValue)
    {
        if (ht.ContainsKey(name))
            return (long)((double)ht[name]);
        else
            return defValue;
    }
}
