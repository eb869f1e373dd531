using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Downloads one resource: takes a loading slot for the resource's URL (the scheduler may map it
/// onto a graph server), fetches the slot's URL with WWW, frees the slot and raises OnComplete when
/// the download has no error, OnFailure otherwise. The resource reads the result through WWW and
/// then disposes the loader.
/// </summary>
class AssetBundleLoader : MonoBehaviour
{
    ILogger logger;
    LoadingScheduler scheduler;
    Profiler profiler;

    LoadingSlot? slot;
    WWW www;
    Coroutine loading;

    public event EventHandler OnComplete;
    public event EventHandler OnFailure;

    public WWW WWW {
        get { return www; }
    }

    public void Load( AssetBundleResource resource, ILogger logger, LoadingScheduler scheduler, Profiler profiler, bool instantiate ) {
        this.logger = logger;
        this.scheduler = scheduler;
        this.profiler = profiler;

        slot = scheduler.CreateSlot(resource.Url);
        loading = StartCoroutine(Loading());
    }

    IEnumerator Loading() {
        string url = slot.Value.url;
        if ( logger != null ) {
            logger.Send("Resource ~ start loading: " + url, ErrorLevel.trace);
        }
        if ( profiler != null ) {
            profiler.AddTimer(url);
        }

        www = new WWW(url);
        yield return www;

        ReleaseSlot();
        if ( profiler != null ) {
            profiler.PrintTime(url);
            profiler.DelTimer(url);
        }

        if ( string.IsNullOrEmpty(www.error) ) {
            if ( www.bytes != null ) {
                AssetBundleResource.TotalBytesDownloaded += www.bytes.Length;
            }
            FireOnComplete();
        }
        else {
            if ( logger != null ) {
                logger.Send("Resource ~ Failed to load " + url, www.error, ErrorLevel.warning);
            }
            FireOnFailure();
        }
    }

    void ReleaseSlot() {
        if ( slot.HasValue ) {
            scheduler.DestroySlot(slot);
        }
        slot = null;
    }

    protected void FireOnComplete() {
        if ( OnComplete != null ) {
            OnComplete(this, EventArgs.Empty);
        }
    }

    protected void FireOnFailure() {
        if ( OnFailure != null ) {
            OnFailure(this, EventArgs.Empty);
        }
    }

    public void Dispose() {
        if ( loading != null ) {
            StopCoroutine(loading);
            loading = null;
        }
        ReleaseSlot();
        if ( www != null ) {
            www.Dispose();
            www = null;
        }
    }
}
