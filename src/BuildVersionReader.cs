/*
 * Reads the build version as trimmed text from a Resources text asset at the path the PathBuilder
 * gives, and returns an empty string when no asset loads.
 */
using System;
using UnityEngine;

class BuildVersionReader
{
    private PathBuilder _pathBuilder;

    public BuildVersionReader(PathBuilder pathBuilder)
    {
        _pathBuilder = pathBuilder; 
    }

    public string Read()
    {
        TextAsset version = Resources.Load(_pathBuilder.GetBuildVersionPath()) as TextAsset;
        string Version = string.Empty;
        if (version != null)
        {
            // don't use xml loader, because of version like 10.0
            Version = version.text.Trim();
        }

        return Version;
    }
}
