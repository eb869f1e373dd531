/*
 * Loads an asset bundle through a per-resource loader GameObject placed under a scene object named
 * by LoadingRootName, then exposes the bundle and its main asset. StartLoadingObject creates the
 * loader, attaches an AssetBundleLoader and subscribes to its completion and failure events. A
 * failure releases the loader and retries until the attempt limit, then sets ErrorLoad. On
 * completion the bundle is taken at once and the state set to Ready, or, when instantiate is
 * false, the state goes to Loaded and a later Instantiate call takes the bundle; Dispose unloads
 * the bundle and destroys the loader.
 */
using System;
using UnityEngine;

class AssetBundleResource : IBaseResource
{
    protected const string LoadingRootName = "LoadingRoot";
    protected const string LoaderName = "Loader";

    /// <summary>
    /// Counts retries after the first failure: loadingAttemptId starts at 0, failures one to five
    /// each retry, and the sixth sets ErrorLoad, so at most six loads are tried.
    /// </summary>
    protected const int MAX_LOADING_ATTEMPT = 5;

    /// <summary>
    /// Shared by every instance and filled lazily by FindRoot; once found it is reused instead of
    /// searched for again.
    /// </summary>
    protected static GameObject root = null;

    protected GameObject loaderObj;
    protected AssetBundle download;

    protected LoadingScheduler scheduler;
    protected AppConfig cfg;
    protected Profiler profiler;

    protected AssetBundleLoader assetLoader;

    protected int loadingAttemptId = 0;

    /// <summary>
    /// When false, completion stops at the Loaded state and the bundle stays in the loader's WWW
    /// until Instantiate is called.
    /// </summary>
    protected bool instantiate = true;

    public AssetBundleResource(string url, ResourceManager resourceManager, ILogger logger,
                                LoadingScheduler scheduler, AppConfig cfg, Profiler profiler, bool instantiate)
        : base(url, resourceManager, logger)
    {
        this.scheduler = scheduler;
        this.cfg = cfg;
        this.profiler = profiler;
        this.instantiate = instantiate;
    }

    //-- static -----------------------------------------

    static System.Text.Encoding enc = new System.Text.ASCIIEncoding();
    protected static int totalBytesDownloaded = 0;

    public static int TotalBytesDownloaded
    {
        set { totalBytesDownloaded = value; }
        get { return totalBytesDownloaded; }
    }

    //---------------------------------------------------

    protected static GameObject FindRoot()
    {
        // GameObject.Find runs again only while root is still null, for example before the root
        // object exists in the scene.
        if (root == null)
            root = GameObject.Find(LoadingRootName);
        return root;
    }

    protected GameObject CreateLoader()
    {
        GameObject internetLoaderRoot = FindRoot();

        // Without the root no loader is made and null is returned, so StartLoadingObject does
        // nothing beyond this log.
        if (internetLoaderRoot == null)
        {
            if (Logger != null)
                Logger.Send("Resource ~ Loader is null", ErrorLevel.error);
        }
        else
        {
            loaderObj = new GameObject(LoaderName);
            // The new object is also stored in loaderObj so DestroyLoader can remove it later.
            loaderObj.transform.parent = internetLoaderRoot.transform;
            return loaderObj;
        }
        return null;
    }

    //- IBaseResource ---------------------------------

    public override void StartLoadingObject()
    {
        GameObject loaderObj = CreateLoader();

        if (loaderObj != null)
        {
            AssetBundleLoader assetLoader = this.loaderObj.AddComponent<AssetBundleLoader>();
            // These handlers stay subscribed until ReleaseLoaderObject removes them, which happens
            // on failure and in Instantiate.
            assetLoader.OnComplete += new EventHandler(OnComplete);
            assetLoader.OnFailure += new EventHandler(OnFailure);
            assetLoader.Load(this, Logger, scheduler, profiler, instantiate);
        }
    }

    public override object Data
    {
        get
        {
            // Null until Instantiate has taken the bundle, and null again after Dispose.
            if (download != null)
                return download.mainAsset;
            return null;
        }
    }

    public AssetBundle Bundle
    {
        get
        {
            return download;
        }
    }

    //- Event Handlers.

    protected virtual void OnFailure(object sender, EventArgs e)
    {
        // The failed loader is released first so that StartLoadingObject can create a fresh one on
        // retry.
        AssetBundleLoader assetLoader = sender as AssetBundleLoader;
        if (assetLoader != null)
            ReleaseLoaderObject(assetLoader);

        if (loadingAttemptId >= MAX_LOADING_ATTEMPT)
        {
            SetState(ResourceState.ErrorLoad);
        }
        else
        {
            ++loadingAttemptId;
            if (Logger != null)
                Logger.Send("Loading ~ Loading was failed. Try again.", "attempt id = " + loadingAttemptId + ". resource = " + Url, ErrorLevel.warning);
            StartLoadingObject();
        }
    }

    protected virtual void OnComplete(object sender, System.EventArgs e)
    {
        AssetBundleLoader assetLoader = sender as AssetBundleLoader;
        this.assetLoader = assetLoader;
        if (instantiate)
        {
            Instantiate();
        }
        else
        {
            if (Logger != null)
                Logger.Send("Loading ~ Will instantiate " + Url, ErrorLevel.trace);
            SetState(ResourceState.Loaded);
        }
    }

    public override void Dispose()
    {
        if (download != null)
        {
            // Passing true also unloads the objects already loaded from the bundle.
            download.Unload(true);
            download = null;
        }

        DestroyLoader();

        // The base resets the state to WaitCreation, so a later Load goes back through the
        // resource manager.
        base.Dispose();
    }

    protected void DestroyLoader()
    {
        if (loaderObj != null)
        {
            GameObject.Destroy(loaderObj);
            loaderObj = null;
        }
        assetLoader = null;
    }

    protected void ReleaseLoaderObject(AssetBundleLoader assetLoader)
    {
        if (assetLoader != null)
        {
            // Removing with a new delegate works because delegate equality compares target and
            // method.
            assetLoader.OnComplete -= new EventHandler(OnComplete);
            assetLoader.OnFailure -= new EventHandler(OnFailure);
            assetLoader.Dispose();
        }

        DestroyLoader();
    }

    //- Real load of an asset bundle.

    public virtual void Instantiate()
    {
        // The bundle must be read before ReleaseLoaderObject disposes the loader and clears
        // assetLoader.
        download = assetLoader.WWW.assetBundle;
        ReleaseLoaderObject(assetLoader);

        SetState(ResourceState.Ready);
    }
}
