/*
 * Downloads through the asset-bundle path with instantiate forced on, but reads the raw downloaded
 * bytes as UTF-8 XML, decrypting them first when asked. A successful parse exposes the document
 * through Xml and sets Ready, while a missing loader, WWW or byte array sets ErrorLoad.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;

class XmlAssetBundleResource : AssetBundleResource
{
    XmlDocument xml;
    bool decrypt;

    public XmlAssetBundleResource(string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, Profiler profiler, bool decrypt) : 
    base( url, resourceManager, logger, scheduler, cfg, profiler, true ) {
        this.decrypt = decrypt;
    }

    public override XmlDocument Xml {
        get {
            return xml;
        }
    }

    protected override void OnComplete(object sender, EventArgs e) {
        AssetBundleLoader dataLoader = sender as AssetBundleLoader;
        byte [] data;
        if (dataLoader != null && dataLoader.WWW != null && dataLoader.WWW.bytes != null ) {
            xml = new XmlDocument();
            // A null resolver stops the parser fetching external DTDs or entities the document
            // refers to.
            xml.XmlResolver = null;
            data = dataLoader.WWW.bytes;
            if (decrypt) {
                data = Utils.Decrypt(data);               
            }
            using(MemoryStream stream = new MemoryStream(data)) {
                using( StreamReader reader = new StreamReader (stream, System.Text.Encoding.UTF8)) {
                    // Malformed XML throws here, before the loader is released or any state is
                    // set.
                    xml.Load(reader);
                }
            }
            ReleaseLoaderObject(dataLoader);
            SetState(ResourceState.Ready);
            FireOnReady();
        }
        else {
            SetState(ResourceState.ErrorLoad);
            FireOnError();
        }
    }
}
