/*
 * On Start, downloads an asset bundle and hands the text of its main TextAsset to VersionBase. It
 * raises OnError when the download reports an error and OnReady otherwise. Init must run before
 * Start for logging to happen.
 */
using System.Collections;
using UnityEngine;
using System;

class VersionLoader : MonoBehaviour
{
    PathBuilder pathBuilder;
    ILogger logger;

    public event EventHandler OnReady;
    public event EventHandler OnError;

    public void Init(PathBuilder pathBuilder, ILogger logger) {
        this.pathBuilder = pathBuilder;
        this.logger = logger;
    }

    void Start () {
        StartCoroutine(LoadVersions());
    }

    IEnumerator LoadVersions() {
        string versions_url = "";
        WWW download = new WWW(versions_url);
        yield return download;

        if (!string.IsNullOrEmpty(download.error)) {
            if ( OnError != null ) {
                OnError(this, EventArgs.Empty);
            }
        }
        else {
            // OnReady still fires when the bundle is missing or its main asset isn't a TextAsset,
            // leaving the version map unchanged.
            AssetBundle ab = download.assetBundle;
            TextAsset txtAsset;
            if ( ab != null ) {
                txtAsset = ab.mainAsset as TextAsset;
                if ( txtAsset != null ) {
                    VersionBase.ImportFromText( txtAsset.text );
                    if ( logger != null ) {
                        logger.Send( "versions - ok" );
                    }
                }
            }
            if ( OnReady != null ) {
                OnReady(this, EventArgs.Empty);
            }
        }

        // Disposed on both branches.
        download.Dispose();
    }
}
