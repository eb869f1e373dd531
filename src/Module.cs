/*
 * Holds a module name and version and turns them into a Hashtable keyed "name" and "version"; null
 * fields stay null.
 */
using System.Collections;

internal class Module
{
    public string Name;
    public string Version;

    public Module()
    {
    }

    public Hashtable Serialize()
    {
        var hashtable = new Hashtable();

        hashtable["name"] = Name;
        hashtable["version"] = Version;

        return hashtable;
    }
}
