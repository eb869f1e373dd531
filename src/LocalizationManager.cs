/*
 * Loads a language's text set into a MessageTemplatesStorage and answers translation requests from
 * it. ReInit builds the path for a language code, swaps in an empty storage, clears Ready and
 * starts an XML resource load. The ready or error handler detaches both handlers, parses the XML
 * or skips it, and sets Ready, which raises OnComplete. A second path unpacks a zlib-compressed
 * binary set on a thread pool worker and fills the storage the same way. Translate maps a string
 * key to a numeric id and fetches the client message, and the timer, key and pet helpers build
 * their texts on top of it.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using Jalvivio.Common.Utils.Zlib;

/// <summary>
/// Pairs a code page name with its number.
/// </summary>
internal class CodePage
{
    public string Name;
    public int Code;

    public CodePage(string name, int code)
    {
        Name = name;
        Code = code;
    }
}

class LocalizationManager : IGameManager
{
    public event EventHandler OnComplete;

    IResource resource;
    RawDataResource _locRes;
    MessageTemplatesStorage _mts;
    ILogger logger;
    AppConfig config;
    ResourceManager resourceManager;
    PathBuilder pathBuilder;
    bool ready;

    /// <summary>
    /// Holds -1 until ReInit is first called. ReInit stores the code before loading starts, so the
    /// value is the requested language even while loading or after a failed load.
    /// </summary>
    private int _currentLanguageCode = -1;

    List<CodePage> codes = new List<CodePage>();

    public LocalizationManager(ILogger logger, PathBuilder pathBuilder, ResourceManager resourceManager, AppConfig config) : base(logger)
    {
        this.logger = logger;
        this.config = config;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        _mts = new MessageTemplatesStorage();
        Ready = false;
        // Registers this instance with Translator through its Manager property.
        Translator.Manager = this;
    }

    public void ReInit(int code)
    {
        var path = pathBuilder.GetLocalizationSetUrl(code);
        _currentLanguageCode = code;

        // A fresh storage is created, so lookups return the !_id_! marker until the new set is
        // parsed, instead of serving texts from the previous language.
        _mts = new MessageTemplatesStorage();
        // Ready is cleared first so that the true the handlers set later counts as a change and
        // raises OnComplete again.
        Ready = false;

        resource = resourceManager.GetStreamXml(path, false);
        
        // Both handlers are attached before Load, and each handler detaches both, so a resource
        // reports to this manager only once.
        resource.OnReady += onLoadXMLLocalizationComplete;
        resource.OnError += onLoadXMLLocalizationError;
        resource.Load();
    }

    public override void Start()
    {
        base.Start();
    }

    public int currentLanguageCode
    {
        get
        {
            return _currentLanguageCode;
        }
    }

    public bool Ready
    {
        get
        {
            return ready;
        }
        private set
        {
            // OnComplete fires only on a false-to-true change, so setting true twice raises it
            // once.
            if (ready != value)
            {
                ready = value;
                if(ready && OnComplete!=null)
                {
                    OnComplete(this, EventArgs.Empty);
                }
            }
        }
    }

    public MessageTemplatesStorage MessageTemplatesStorage
    {
        get
        {
            return _mts;
        }
    }

    public List<int> GetAllLanguages()
    {
        return config.AvailableLanguages;
    }

    /// <summary>
    /// Lowercases the key, maps it to a numeric id and returns the client message for that id. An
    /// unknown key comes back wrapped as !_key_! so missing texts are visible, and a null or empty
    /// key gives an empty string.
    /// </summary>
    public string Translate(string key)
	{
        if (string.IsNullOrEmpty(key))  return string.Empty;

		uint intKey;
		if(LocalizationKeysDictionary.Localization.TryGetValue(key.ToLower(), out intKey))
		{
			return this.MessageTemplatesStorage.getClientMsg(intKey);
		}

		return "!_"+key+"_!";
	}

    private void ParseXML(XmlDocument xml)
    {
        // The document's last child is used as the root, so nodes placed before the root element,
        // such as an XML declaration, are passed over.
        XmlNode rootNode = xml.LastChild;
        foreach (XmlNode textNode in rootNode.ChildNodes)
        {
            List<string> keys = new List<string>();
            if (textNode.Attributes != null && textNode.Attributes["name"] != null)
            {
                // The name attribute is the only key, and it is stored exactly as written, without
                // lowercasing.
                keys.Add(textNode.Attributes["name"].InnerText);
            }
            string translation = string.Empty;
            // FirstChild is null for an empty element, so it is checked first.
            if (textNode.FirstChild != null && textNode.FirstChild.NodeType == XmlNodeType.Text)
            {
                translation = textNode.InnerText;
                // Turns the two-character sequence backslash-n written in the XML into a real line
                // break.
                translation = translation.Replace("\\n", "\n");
            }

            // Elements without a name or with empty text are dropped, so their keys later resolve
            // to the missing marker.
            if (keys.Count > 0 && !string.IsNullOrEmpty(translation))
            {
                _mts.addTemplate(keys, translation);
            }
        }

        // Publishes the collected templates in one swap before Ready is raised, so OnComplete
        // listeners see the full set.
        _mts.completeAddTemplates();
        Ready = true;

    }

    private void onLoadXMLLocalizationComplete(object sender, EventArgs e)
    {
        var res = sender as IResource;
        if (res == null) return;

        res.OnReady -= onLoadXMLLocalizationComplete;
        res.OnError -= onLoadXMLLocalizationError;

        var xml = res.Xml;

        // A missing document still sets Ready, so listeners are not left waiting; lookups then
        // return markers.
        if (xml != null)
        {
            ParseXML(xml);
        }
        else
        {
            Ready = true;    
        }
    }

    private void onLoadXMLLocalizationError(object sender, EventArgs e)
    {
        var res = sender as IResource;
        if (res == null) return;

        res.OnReady -= onLoadXMLLocalizationComplete;
        res.OnError -= onLoadXMLLocalizationError;

        if (logger != null)
            logger.Send("Localization load failed", ErrorLevel.error);
        // Ready is set even on failure so waiting code continues; texts then show as markers.
        Ready = true;
    }
    #region OLD
    /// <summary>
    /// Handles a completed binary resource. It logs, detaches both handlers and, when bytes are
    /// present, parses them on a thread pool worker instead of the calling thread.
    /// </summary>
    private void onLoadLocalizationComplete(object sender, EventArgs e)
    {
        var res = sender as IResource;
        if (res == null) return;

        if (logger != null)
            logger.Send("Localization " + currentLanguageCode.ToString() + " loaded");

        res.OnReady -= onLoadLocalizationComplete;
        res.OnError -= onLoadLocalizationError;

        byte[] source = res.Bytes;

        if (source.Length > 0)
            ThreadPool.QueueUserWorkItem(new WaitCallback(threadParseLocalizationFile), source);
    }

    private void onLoadLocalizationError(object sender, EventArgs e)
    {
        var res = sender as IResource;
        if (res==null) return;

        res.OnReady -= onLoadLocalizationComplete;
        res.OnError -= onLoadLocalizationError;

        if(logger!=null)
            logger.Send("Localization load failed", ErrorLevel.error);
        Ready = true;
    }

    /// <summary>
    /// Inflates the whole array one byte at a time until ZInputStream.Read returns -1. The result
    /// is rewound to position 0 so the reader starts at the first byte; the capacity is only an
    /// initial size, and the stream grows as bytes are written.
    /// </summary>
    private MemoryStream getAsStreamZlib(byte[] zipBytes)
    {
        // Get an uncompressed stream
        int offset = 0; // = position in array
        int count = zipBytes.Length;

        ZInputStream zipInputStream = new ZInputStream(new MemoryStream(zipBytes, offset, count));

        MemoryStream resultStream = new MemoryStream(count * 2); // Must be a bit more then uncompressed byte[] length

        int str = 0;
        int rdLength = -1;

        while (rdLength != (str = zipInputStream.Read()))
        {
            resultStream.WriteByte((byte)str);
        }

        resultStream.Seek(0, SeekOrigin.Begin);

        return resultStream;
    }

    /// <summary>
    /// Reads the decompressed set in this layout: a uint locale id and an int record count, then
    /// for each record a uint id, an int count of extra uint ids, those ids, an int byte length and
    /// that many UTF-8 bytes. Every id, as a decimal string, maps to the same text, so a record
    /// with two extra ids is reachable under three keys.
    /// </summary>
    private void threadParseLocalizationFile(object state)
    {
        byte[] source = state as byte[];

        MemoryStream stream = getAsStreamZlib(source);

        using (BinaryReader binReader = new BinaryReader(stream))
        {

            uint localeId = binReader.ReadUInt32();

            int numOfRecords = binReader.ReadInt32();
            for (int i = 0; i < numOfRecords; i++)
            {
                string stringId = binReader.ReadUInt32().ToString();

                List<string> keys = new List<string>();
                keys.Add(stringId);

                int numOfIntKeys = binReader.ReadInt32();
                for (int j = 0; j < numOfIntKeys; j++)
                {
                    String id = binReader.ReadUInt32().ToString();
                    keys.Add(id);
                }

                int lenOfString = binReader.ReadInt32();
                string str = Encoding.UTF8.GetString(binReader.ReadBytes(lenOfString));

                // Text containing {*} is stored as the pieces around the markers, and
                // MessageTemplatesStorage fills each gap with a parameter. For example, "Hit {*}
                // for {*}" becomes ["Hit ", " for ", ""]. Other text is stored whole.
                if (str.IndexOf("{*}") != -1)
                    _mts.addTemplate(keys, str.Split(new string[] { "{*}" }, StringSplitOptions.None));
                else
                    _mts.addTemplate(keys, str);
            }

            _mts.completeAddTemplates();

        }

        // Runs on the worker thread, so OnComplete handlers are called on that thread.
        Ready = true;

        if (logger != null)
            logger.Send("Localization parse complete");
    }
#endregion

    /// <summary>
    /// Formats seconds as mm:ss with at least two minute digits. For example, 125 gives 2 minutes
    /// and 5 seconds, so "02:05". Minutes are not wrapped into hours, so 3700 gives "61:40".
    /// </summary>
    public string GetTimeStringFormat(int timerValueSec)
    {
        int minutes = 0;

        if (timerValueSec >= 60)
        {
            minutes = timerValueSec / 60;
        }

        int seconds = timerValueSec - minutes * 60;

        string timerStr = string.Empty;

        if (minutes < 10)
        {
            timerStr = "0" + minutes + ":";
        }
        else
        {
            timerStr = minutes + ":";
        }

        if (seconds < 10)
        {
            timerStr = timerStr + "0" + seconds;
        }
        else
        {
            timerStr = timerStr + seconds.ToString();
        }

        return timerStr;
    }

    public string GetKeyCodeRepresentation(KeyCode code)
    {
        string result = string.Empty;
        int codeValue = (int)code;
        // Values 48 to 57 are Unity's Alpha0 to Alpha9, so subtracting 48 gives the digit: Alpha7
        // is 55 and shows as "7".
        if (codeValue >= 48 && codeValue <= 57)
        {
            result = (codeValue - 48).ToString();
        }
        else if (code == KeyCode.Mouse0)
        {
            result = Translate("lmb_caption");
        }
        else if (code == KeyCode.Mouse1)
        {
            result = Translate("rmb_caption");
        }
        else
        {
            // Other keys fall back to the enum member name, for example "Space".
            result = code.ToString();
        }

        return result;
    }

    public bool HasCode(int code)
    {
        // Linear search of the configured language codes; this local list hides the codes field.
        List<int> codes = GetAllLanguages();
        for (int i = 0; i < codes.Count; i++)
        {
            if (codes[i] == code)
                return true;
        }
        return false;
    }

    public string PetNickname(int type, int subtype)
    {
		// Type 3 and subtype 1 give the key bird_3_1, which Translate lowercases before lookup.
		var textKey = string.Format("bird_{0}_{1}", type.ToString(), subtype.ToString());

        return Translate(textKey);
    }

	public string PetDescription(int type, int subtype)
	{
        var textKey = string.Format("desc_{0}_{1}", type.ToString(), subtype.ToString());
        return Translate(textKey);
	}
}
