/*
 * Loads an object synchronously from Unity's Resources folder, using the url as the resource path,
 * and exposes it as Data.
 */
using System;
using UnityEngine;

class PrefabResource : IBaseResource
{
    protected UnityEngine.Object download;

    //--       
    
    public PrefabResource(string url, ResourceManager resourceManager, ILogger logger)
        : base(url, resourceManager, logger)
    {
    }

    public override object Data
    {
        get { return this.download; }
    }

    //--

    public override void StartLoadingObject()
    {
        download = Resources.Load(this.Url);
        // Events are fired directly rather than through SetState, so this load does not change
        // State.
        if (download != null)
        {
            FireOnReady();
        }
        else
        {
            FireOnError();
        }
    }
}
