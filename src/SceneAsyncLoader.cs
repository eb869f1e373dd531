/*
 * Loads the scene named by a SceneAssetBundleResource additively in a coroutine and reports the
 * result through OnComplete or OnFailure; Load stores the resource and logger and starts the
 * coroutine, and Dispose stops it.
 */
using UnityEngine;
using System;
using System.Collections;

class SceneAsyncLoader : MonoBehaviour
{
    SceneAssetBundleResource resource;
    ILogger logger;
    public event EventHandler OnComplete;
    public event EventHandler OnFailure;

    AsyncOperation operation;
    public AsyncOperation Operation {
        get { return operation; } 
    }

    /// <summary>
    /// A null resource starts nothing, so neither event fires.
    /// </summary>
    public void Load( SceneAssetBundleResource resource, ILogger logger ) {
        if (resource == null) {
            return;
        }
        this.resource = resource;
        this.logger = logger;
        StartCoroutine(Loading());
    }

    IEnumerator Loading() {
        if (resource != null) {
            if ( logger != null ) {
                logger.Send("Resource ~ start loading scene: " + resource.Name, ErrorLevel.trace);
            }
            if ( operation == null ) {
                // The scene must be loadable by name before the async additive load is requested.
                if (Application.CanStreamedLevelBeLoaded(resource.Name)) {
                    operation = Application.LoadLevelAdditiveAsync(resource.Name);
                }
                else {
                    if ( logger != null ) {
                        logger.Send("Problems with scene format Resource ~ loading scene: " + resource.Name , ErrorLevel.error);
                    }
                    FireOnFailure();
                }
            }
            // Yielding the AsyncOperation resumes the coroutine once the scene load finishes.
            yield return operation;

            // Completion is reported only for an existing, finished operation; everything else
            // counts as failure.
            if ( operation != null && operation.isDone ) {
                FireOnComplete();
            }
            else {
                FireOnFailure();
            }      
        }
    }

    protected void FireOnComplete() {
        if ( logger != null && resource != null ) {
            logger.Send("Resource ~ Scene loaded successfully: " + resource.Name, ErrorLevel.trace);
        }
        if ( OnComplete != null ) {
            OnComplete(this, EventArgs.Empty );
        }
    }

    protected void FireOnFailure() {
        if ( logger != null && resource != null ) {
            logger.Send("Resource ~ Failed to load scene: " + resource.Name);
        }
        if ( OnFailure != null ) {
            OnFailure(this, EventArgs.Empty );
        }
    }


    /// <summary>
    /// Stops the coroutine, the only place events are raised from; the component itself stays on
    /// its GameObject.
    /// </summary>
    public void Dispose() {
        StopAllCoroutines();
    }
}
