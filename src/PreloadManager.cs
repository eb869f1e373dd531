/*
 * Preloads scene asset bundles and tracks them by their scene path. LoadMap registers a path once,
 * asks the ResourceManager for the scene bundle and subscribes to its ready and error events. The
 * internal handlers unsubscribe, update the tracking list and pass the event on to OnMapReady or
 * OnMapError. The whole-queue queries look up each tracked path's AssetBundleResource: IsLoaded
 * accepts Loaded or Ready, IsReady accepts only Ready, and Instantiate moves Loaded bundles to
 * Ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class PreloadManager
{
	public EventHandler OnMapReady;
	public EventHandler OnMapError;
	
	public EventHandler OnAnimReady;
	public EventHandler OnAnimError;
	
	public EventHandler OnGuiReady;
    public EventHandler OnGuiError;

    private enum ResourceType { Map = 0, Animation, Gui }

    private class PreloadDesc
    {
        public ResourceType type;
        public string path;
        /// <summary>
        /// Set only by OnMapReadyInternal and reported by IsReady(string).
        /// </summary>
        public bool isReady;
    }

    private ResourceManager resourceManager;
    private PathBuilder pathBuilder;
    private ILogger logger;

    private List<PreloadDesc> resources = new List<PreloadDesc>();

    public PreloadManager(ResourceManager resourceManager, PathBuilder pathBuilder, ILogger logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.logger = logger;
    }

    private PreloadDesc FindDesc(string path)
    {
        for (int i = 0; i < resources.Count; ++i)
        {
            if (resources[i].path == path)
                return resources[i];
        }

        return null;
    }

    public bool IsReady(string path)
    {
        PreloadDesc desc = FindDesc(path);
        if (desc != null)
            return desc.isReady;

        return false;
    }

    /// <summary>
    /// Returns true when nothing is tracked.
    /// </summary>
    public bool IsLoaded()
    {
        for (int i = 0; i < resources.Count; ++i)
        {
            IResource res = resourceManager.GetAssetBundle(resources[i].path);
            AssetBundleResource bundleRes = res as AssetBundleResource;

            // Ready bundles also count as loaded; any state other than Ready or Loaded fails the
            // check.
            if (bundleRes.State == ResourceState.Ready) continue;
            if (bundleRes.State != ResourceState.Loaded) return false;
        }

        return true;
    }

    /// <summary>
    /// Stricter than IsLoaded: a bundle still in Loaded makes this false until Instantiate runs.
    /// </summary>
    public bool IsReady()
    {
        for (int i = 0; i < resources.Count; ++i )
        {
            IResource res = resourceManager.GetAssetBundle(resources[i].path);
            AssetBundleResource bundleRes = res as AssetBundleResource;

            if (bundleRes.State != ResourceState.Ready)
                return false;
        }

        return true;
    }

    /// <summary>
    /// True from LoadMap until ClearPreloadQueue or an error removes the path, and it stays true
    /// after the level is ready.
    /// </summary>
    public bool IsLoading(string path)
    {
        return FindDesc(path) != null;
    }

    public List<string> LoadingQueue
    {
        get
        {
            List<string> list = new List<string>();
            for (int i = 0; i < resources.Count; ++i)
                list.Add(resources[i].path);

            return list;
        }
    }

    public void Instantiate()
    {
        for (int i = 0; i < resources.Count; ++i)
        {
            IResource res = resourceManager.GetAssetBundle(resources[i].path);
            AssetBundleResource bundleRes = res as AssetBundleResource;

            // Only Loaded bundles are instantiated, and Instantiate moves them to Ready, so a
            // second call skips them.
            if (bundleRes.State == ResourceState.Loaded)
            {
                if (logger != null) logger.Send("Preloading ~ Instantiate: " + res.Url, ErrorLevel.trace);
                bundleRes.Instantiate();
            }
        }
    }

    public void ClearPreloadQueue()
    {
        // Drops the subscribers as well as the tracked list.
        OnMapReady = null;
        OnMapError = null;

        OnAnimReady = null;
        OnAnimError = null;

        OnGuiReady = null;
        OnGuiError = null;

        resources.Clear();
    }

	public void LoadMap(string levelName)
	{
		string url = pathBuilder.GetScenePath(levelName);
		// A path that is already tracked is not requested again, so repeated calls for the same
		// level do nothing.
		if(FindDesc(url) == null)
		{
            if (logger != null) logger.Send("Preloading ~ Start preloading of " + levelName, ErrorLevel.trace);

            // Added before Load so the handlers find the entry even if Load reports straight away.
            resources.Add(new PreloadDesc() { path = url });

            IResource res = resourceManager.GetSceneAssetBundle(url, levelName, false);
            res.OnReady += OnMapReadyInternal;
            res.OnError += OnMapErrorInternal;
            res.Load();
		}
	}
	
	void OnMapReadyInternal(object sender, EventArgs e)
	{
        IResource res = sender as IResource;
        // Unsubscribing both handlers makes each resource report to this manager only once.
        res.OnReady -= OnMapReadyInternal;
        res.OnError -= OnMapErrorInternal;

        PreloadDesc desc = FindDesc(res.Url);
        if (desc != null) desc.isReady = true;

        if (logger != null) logger.Send("Preloading ~ Level is preloaded successfully", ErrorLevel.trace);

        if(OnMapReady != null)
		    OnMapReady(sender, e);
	}
	
	void OnMapErrorInternal(object sender, EventArgs e)
	{
        IResource res = sender as IResource;
        res.OnReady -= OnMapReadyInternal;
        res.OnError -= OnMapErrorInternal;

        // Dropping the entry lets a later LoadMap request the level again.
        resources.RemoveAll(d => d.path == res.Url);

        if (OnMapError != null)
		    OnMapError(sender, e);
	}
}
