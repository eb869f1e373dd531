/*
 * Loads an asset bundle, then loads a scene from it additively by the name given at construction.
 * When the bundle download completes, it either goes on to Instantiate or, with instantiate off,
 * stops at Loaded. Instantiate takes the bundle from the download loader, releases that loader,
 * creates a new loader object and attaches a SceneAsyncLoader whose completion sets Ready and
 * whose failure sets ErrorLoad.
 */
using UnityEngine;
using System;


class SceneAssetBundleResource : AssetBundleResource
{
    string actualName = string.Empty;

    public SceneAssetBundleResource( string url, string actualName, ResourceManager resourceManager, ILogger logger, LoadingScheduler sheduler, AppConfig cfg, Profiler profiler, bool instantiate ) : base( url, resourceManager, logger, sheduler, cfg, profiler, instantiate ) {
        this.actualName = actualName; 
    }

    public string Name {
        get {
            return actualName;
        }
    }

    /// <summary>
    /// Always null for scene bundles.
    /// </summary>
    public override object Data {
        get {
            return null;
        }
    }

    /// <summary>
    /// The loader is stored in assetLoader because Instantiate reads the bundle from it, whether
    /// called right away or later.
    /// </summary>
    protected override void OnComplete(object sender, EventArgs e) {
        AssetBundleLoader dataLoader = sender as AssetBundleLoader;

        assetLoader = dataLoader;
        if ( instantiate ) {        
            Instantiate();
        }
        else {
            if ( Logger != null ) {
                Logger.Send("Loading ~ Will instantiate " + Url, ErrorLevel.trace);
            }
            SetState(ResourceState.Loaded);
        }
    }

    protected virtual void OnSceneFailure(object sender, EventArgs e) {
        SetState(ResourceState.ErrorLoad);
        SceneAsyncLoader loader = sender as SceneAsyncLoader;
        if ( loader != null ) {
            ReleaseLoaderObject(loader);
        }
    }

    protected virtual void OnSceneComplete(object sender, EventArgs e) {
        SceneAsyncLoader loader = sender as SceneAsyncLoader;

        if ( loader != null ) {
            ReleaseLoaderObject(loader);
        }

        SetState(ResourceState.Ready);  
    }

    /// <summary>
    /// Dispose stops the scene loader's coroutine, so no further scene event arrives, before
    /// DestroyLoader runs.
    /// </summary>
    protected void ReleaseLoaderObject(SceneAsyncLoader sceneLoader) {
        if ( sceneLoader != null ) {
            sceneLoader.OnComplete -= OnComplete;
            sceneLoader.OnFailure -= OnFailure;
            sceneLoader.Dispose();
        }

        DestroyLoader();
    }

    public override void Instantiate() {
        // The bundle is read before the download loader is released on the next line.
        download = assetLoader.WWW.assetBundle;
        ReleaseLoaderObject( assetLoader );
        GameObject go = CreateLoader();
        // If CreateLoader returns null, no scene load starts and the state stays as it was.
        if ( go != null ) { 
            SceneAsyncLoader sceneLoader = loaderObj.AddComponent<SceneAsyncLoader>();
            sceneLoader.OnComplete += OnSceneComplete;
            sceneLoader.OnFailure += OnSceneFailure;
            sceneLoader.Load(this, Logger);
        }
    }
}
