/*
 * Caches resources by URL and starts their loading, either at once or through an optional
 * LoadingScheduler queue. Each Get method returns the cached entry for a URL or builds and caches
 * a new resource of its own type. Load starts a resource when there is no scheduler or the
 * scheduler allows it, and queues it otherwise. Each ready, error or loaded event from a running
 * resource then tries to start one queued resource, so the queue advances only as loads report
 * back. Unload disposes a cached entry and removes it, either directly or in a batch gathered by
 * AddToUnload.
 */
using System;
using System.Collections.Generic;

class ResourceManager : IResourceManager
{
    LoadingScheduler scheduler;
    AppConfig cfg;
    Profiler profiler;
    /// <summary>
    /// Names waiting for UnloadFromQueue, each at most once.
    /// </summary>
    List<string> toUnload = new List<string>();
    /// <summary>
    /// Keyed by URL alone and shared by every Get method, so a URL first requested through one
    /// method returns that same object from the others; the as IResource cast gives null for an
    /// entry that doesn't implement IResource.
    /// </summary>
    Dictionary<string, IBaseResource> cache = new Dictionary<string, IBaseResource>();
    public ResourceManager(
        ILogger logger, 
        LoadingScheduler scheduler, 
        AppConfig cfg,
        Profiler profiler ) : base(logger) {
        this.scheduler = scheduler;
        this.cfg = cfg;
        this.profiler = profiler;
    }

    #region IResourceManager implementation

    /// <summary>
    /// instantiate is used only when the URL is not cached yet; later calls get the first object
    /// whatever flag they pass.
    /// </summary>
    public override IResource GetAssetBundle( string url, bool instantiate ) {
        IBaseResource abr = null;
        if ( !cache.TryGetValue(url, out abr) ) {
            abr = new AssetBundleResource(url, this, Logger, scheduler, cfg, profiler, instantiate);
            cache.Add(url, abr);
        }
        return abr as IResource;
    }

    public override IResource GetAssetBundle( string url ) {
        return GetAssetBundle(url, true);
    }

    /// <summary>
    /// As with GetAssetBundle, sceneName and instantiate only matter for the first request of a
    /// URL.
    /// </summary>
    public override IResource GetSceneAssetBundle( string url, string sceneName, bool instantiate ) {
        IBaseResource sbr = null;
        if ( !cache.TryGetValue(url, out sbr) ) {
            sbr = new SceneAssetBundleResource(url, sceneName, this, Logger, scheduler, cfg, profiler, instantiate);
            cache.Add(url, sbr); 
        }
        return sbr as IResource;
    }

    public override IResource GetSceneAssetBundle( string url, string sceneName ) {
        return GetSceneAssetBundle(url, sceneName, true);
    }

    public override IResource GetRawResource( string url, bool decrypt ) {
        IBaseResource rbr = null;
        if ( !cache.TryGetValue(url, out rbr) ) {
            rbr = new RawDataResource(url, this, Logger, scheduler, cfg, profiler, decrypt);
            cache.Add(url, rbr);
        }
        return rbr as IResource;
    }

    public override IResource GetXML( string url ) {
        IBaseResource rbr = null;
        if ( !cache.TryGetValue(url, out rbr) ) {
            rbr = new XmlResource(url, this, Logger);
            cache.Add(url, rbr);
        }
        return rbr as IResource;
    }

    public override IResource GetStreamXml( string url, bool decrypt ) {
        IBaseResource rbr = null;
        if ( !cache.TryGetValue(url, out rbr) ) {
            rbr = new XmlAssetBundleResource(url, this, Logger, scheduler, cfg, profiler, decrypt);
            cache.Add(url, rbr);
        }
        return rbr as IResource;
    }

    public override IResource GetPrefab( string url ) {
        IBaseResource rbr = null;
        if ( !cache.TryGetValue(url, out rbr) ) {
            rbr = new PrefabResource(url, this, Logger);
            cache.Add(url, rbr);
        }
        return rbr as IResource;
    }

    /// <summary>
    /// A null resource is logged and dropped. Without a scheduler every resource starts at once;
    /// with one, CanLoad decides between starting now and Enqueue, and queued resources are started
    /// only from TryToLoadNextAsset.
    /// </summary>
    public void Load(IBaseResource resource) {
        if (resource == null) {
            if ( Logger != null ) {
                Logger.Send("Resource ~ resource is null", ErrorLevel.error);
            }
            return;
        }
        if ( scheduler == null || scheduler.CanLoad ) {
            resource.SetState(ResourceState.WaitLoading);
            runLoadTask(resource);
        }
        else {
            scheduler.Enqueue( resource );
        }
    }

    /// <summary>
    /// Handlers are attached before StartLoadingObject so events raised while starting still reach
    /// the manager.
    /// </summary>
    void runLoadTask( IBaseResource resource ) {
        if (resource == null) {
            return;
        }
        resource.SetState(ResourceState.Loading);
        resource.OnReady += OnReady;
        resource.OnError += OnError;
        resource.OnLoaded += OnLoaded;
        resource.StartLoadingObject();
    }

    /// <summary>
    /// Ready and error both end a run: all three handlers are detached so this resource stops
    /// reaching the manager until runLoadTask attaches them again, then one queued resource may
    /// start.
    /// </summary>
    void OnReady(object sender, EventArgs e) {
        IBaseResource resource = sender as IBaseResource;
        if ( resource == null ) {
            return;
        }
        resource.OnReady -= OnReady;
        resource.OnError -= OnError;
        resource.OnLoaded -= OnLoaded;
        TryToLoadNextAsset();
    }

    void OnError(object sender, EventArgs e) {
        IBaseResource resource = sender as IBaseResource;
        if ( resource == null ) {
            return;
        }
        resource.OnReady -= OnReady;
        resource.OnError -= OnError;
        resource.OnLoaded -= OnLoaded;
        TryToLoadNextAsset();
    }

    void OnLoaded(object sender, EventArgs e) {
        IBaseResource resource = sender as IBaseResource;
        if ( resource == null ) {
            return;
        }
        // Only OnLoaded is detached here; OnReady and OnError stay attached, so a later Ready or
        // Error from the same resource calls TryToLoadNextAsset once more.
        resource.OnLoaded -= OnLoaded;
        TryToLoadNextAsset();
    }

    /// <summary>
    /// Starts at most one queued resource per call, and only while the scheduler allows it.
    /// </summary>
    void TryToLoadNextAsset() {
        if ( scheduler != null && scheduler.CanLoad) {
            IBaseResource nextToLoad = scheduler.Dequeue();
            if ( nextToLoad != null ) {
                nextToLoad.SetState(ResourceState.WaitLoading);
                runLoadTask(nextToLoad);
            }
        }
    }

    /// <summary>
    /// Skips null entries; toUnload is left as it is.
    /// </summary>
    public  override void Dispose() {
        foreach (var r in cache.Values) {
            if (r == null) {
                continue;
            }
            r.Dispose();
        }
        cache.Clear();
    }

    public override void Unload(string name) {
        IBaseResource bres = null;
        if (cache.TryGetValue(name, out bres)){
            if ( Logger != null ) {
                Logger.Send("Unload resource: " + name, ErrorLevel.trace);
            }
            bres.Dispose();
        }
        // Runs even for names not cached, where Dictionary.Remove simply returns false.
        cache.Remove(name);
    }

    public override void AddToUnload(string name) {
        if (!toUnload.Contains(name)) {
            toUnload.Add(name);
        }
    }

    /// <summary>
    /// Only names still in the cache are unloaded, but the list is cleared completely, dropping
    /// names that were never cached.
    /// </summary>
    public override void UnloadFromQueue() {
        for (int i = 0; i < toUnload.Count; i++) {
            IBaseResource bres = null;
            if (cache.TryGetValue(toUnload[i], out bres)) {
                Unload(toUnload[i]);
            }
        };
        toUnload.Clear();
    }
    #endregion
}
