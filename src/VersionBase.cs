/*
 * Keeps a static map from resource path to version string, filled from key=value text and read
 * with a default of "0".
 */
using System;
using System.Collections.Generic;
using System.IO;

class VersionBase
{
    const char _SPLIT_CHAR = '=';

    static Dictionary<string, string> versions = new Dictionary<string, string>();

    /// <summary>
    /// Clears the map first, then splits each line on '=' and keeps the first two pieces, so
    /// "a=b=c" stores a with value b. A line without '=' or a repeated key throws, leaving the map
    /// partly filled.
    /// </summary>
    public static void ImportFromText(string text) {
        versions.Clear();
        using (StringReader reader = new StringReader(text)) {
            string line;
            do {
                line = reader.ReadLine();
                if ( line != null ) {
                    string[] tokens = line.Split(_SPLIT_CHAR);
                    versions.Add(tokens[0], tokens[1]);
                    Sos.Debug("Hash ~ " + tokens[0] + ":" + tokens[1]);  
                }
            } while( line != null );
        }
    }

    public static string GetVersion(string resourcePath) {
        string ver;
        if (versions.TryGetValue(resourcePath, out ver)) {
            return ver;
        }
        return "0";
    }
}
