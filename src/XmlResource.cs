/*
 * Parses the downloaded TextAsset as UTF-8 XML just before the inherited ready notification,
 * turning any other download result into an error.
 */
using System.Xml;

using System.IO;
using System.Text;
using UnityEngine;

class XmlResource : PrefabResource
{
    XmlDocument xml;

    public XmlResource(string url, ResourceManager resourceManager, ILogger logger ) : base( url, resourceManager, logger ) { }

    public override XmlDocument Xml {
        get {
            return xml;
        }
    }

    protected override void FireOnReady() {
        // A fresh empty document replaces xml even when parsing is skipped, so after an error Xml
        // is empty rather than null.
        xml = new XmlDocument();
        xml.XmlResolver = null;
        TextAsset txt = download as TextAsset;
        if ( txt != null ) {
            using(MemoryStream stream = new MemoryStream(txt.bytes)) {
                using( StreamReader reader = new StreamReader (stream, System.Text.Encoding.UTF8)) {
                    xml.Load(reader);
                }
            }
            base.FireOnReady();
        }
        else {
            FireOnError();
        }
    }
}
