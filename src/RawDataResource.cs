/*
 * Downloads through the asset bundle loader but keeps the raw response bytes instead of an asset
 * bundle, passing them through Utils.Decrypt when decrypt is set.
 */
using System;
using UnityEngine;

class RawDataResource : AssetBundleResource
{
    byte[] bytes;
    bool decrypt;

    public RawDataResource(string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, Profiler profiler, 
        bool decrypt)
        : base(url, resourceManager, logger, scheduler, cfg, profiler, true)
    {
        this.decrypt = decrypt;
    }

    public override byte[] Bytes
    {
        get { return bytes; }
    }

    /// <summary>
    /// Replaces the base completion path, so the instantiate flag passed to the base has no effect
    /// and no bundle is read.
    /// </summary>
    protected override void OnComplete(object sender, System.EventArgs e)
    {
        AssetBundleLoader assetLoader = sender as AssetBundleLoader;
        if (assetLoader != null && assetLoader.WWW != null && assetLoader.WWW.bytes != null)
        {
            bytes = assetLoader.WWW.bytes;

            if (decrypt)
                bytes = Utils.Decrypt(bytes);

            // The bytes are copied out before the loader is released; events fire directly, so
            // State is not set here, and a missing response fires OnError without a retry.
            ReleaseLoaderObject(assetLoader);

            FireOnReady();
        }
        else
        {
            FireOnError();
        }
    }
}
