/*
 * Spreads resource downloads across the graph servers listed in AppConfig and keeps a first-in,
 * first-out queue of resources waiting to load. CreateSlot maps a url's StreamingAssets path onto
 * a server, preferring the server remembered for that path in PlayerPrefs and otherwise the least
 * busy one, and counts the load against that server. DestroySlot takes the count back, so each
 * slot should be destroyed once. CanLoad compares the total count with three downloads per server,
 * and with no servers configured, urls pass through unchanged and loading is not limited.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class LoadingScheduler
{
    private const int MAX_DOWNLOADS_PER_SERVER = 3;

    /// <summary>
    /// Per-server bookkeeping; slotId is the server's index in the config list and is the value
    /// stored in PlayerPrefs.
    /// </summary>
    private class SlotDesc
    {
        public string graphServer;
        public int loadCount;
        public int slotId;
    }

    private AppConfig cfg;
    private ILogger logger;

    private List<SlotDesc> slots = new List<SlotDesc>();
    private Queue<IBaseResource> waitQueue = new Queue<IBaseResource>();

    public LoadingScheduler(AppConfig cfg, ILogger logger)
    {
        this.cfg = cfg;
        this.logger = logger;
    }

    /// <summary>
    /// Called lazily from CreateSlot, so slots stay empty until the first slot is requested.
    /// </summary>
    private void ReadGraphServers()
    {
        if (cfg == null)
            return;

        for (int i = 0; i < cfg.GraphServers.Count; ++i)
        {
            SlotDesc slot = new SlotDesc();
            slot.graphServer = cfg.GraphServers[i];
            slot.slotId = i;

            slots.Add(slot);
        }
    }

    public LoadingSlot CreateSlot(string url)
    {
        if (slots.Count == 0)
            ReadGraphServers();

        if (slots.Count == 0)
        {
            // With no servers, the slot keeps the original url and no load is counted.
            LoadingSlot slotEmpty = new LoadingSlot();
            slotEmpty.url = url;

            return slotEmpty;
        }

        LoadingSlot slot = new LoadingSlot();

        string pathForMapping = url.Substring(url.IndexOf("/StreamingAssets/"));

        SlotDesc currentSlotDesc = null;

        int clip = pathForMapping.IndexOf("?");
        int clip1 = "/StreamingAssets/".Length;
        // Example: ".../StreamingAssets/a/b.unity3d?v=2" gives pathForMapping
        // "/StreamingAssets/a/b.unity3d?v=2" with "?" at 28, so the key is Substring(17, 11) =
        // "a/b.unity3d" and the query string does not affect the mapping.
        string key = pathForMapping.Substring(clip1, clip > 0 ? clip - clip1 : pathForMapping.Length - clip1);

        if (PlayerPrefs.HasKey(key))
        {
            int index = PlayerPrefs.GetInt(key);
            currentSlotDesc = FindSlot(index);

            // A stored index with no matching server, for example after the list shrank, falls
            // back to the least busy server without rewriting the preference.
            if (currentSlotDesc == null)
            {
                if (logger != null)
                    logger.Send("Slot not found. Key path " + key + ", Pref Index = " + index);
                currentSlotDesc = GetFreeServer();
            }

            slot.slotId = currentSlotDesc.slotId;

            if (logger != null)
                logger.Send("Get graph server " + currentSlotDesc.graphServer + " for " + key, ErrorLevel.trace);
        }
        else
        {
            currentSlotDesc = GetFreeServer();
            slot.slotId = currentSlotDesc.slotId;
            // Saving the choice sends later requests for the same path to the same server, also in
            // later sessions.
            PlayerPrefs.SetInt(key, slot.slotId);

            if (logger != null)
                logger.Send("Save graph server " + currentSlotDesc.graphServer + " for " + key, ErrorLevel.trace);
        }

        // The server prefix is joined to the path starting at "/StreamingAssets/", with the query
        // string kept.
        slot.url = currentSlotDesc.graphServer + pathForMapping;
        currentSlotDesc.loadCount++;

        if (logger != null)
            logger.Send("Create loading slot: slotId = " + currentSlotDesc.slotId 
                        + ", graph server = " + currentSlotDesc.graphServer 
                        + ", load count = " + currentSlotDesc.loadCount, ErrorLevel.trace);

        return slot;
    }

    public void DestroySlot(LoadingSlot? slot)
    {
        if (slot.HasValue)
        {
            SlotDesc currentSlotDesc = FindSlot(slot.Value.slotId);
            if (currentSlotDesc != null)
            {
                // Clamped at zero so an extra DestroySlot cannot make the count negative.
                currentSlotDesc.loadCount = System.Math.Max(0, currentSlotDesc.loadCount - 1);

                if (logger != null)
                    logger.Send("Destroy slot: slotId = " + currentSlotDesc.slotId + ", load count = " + currentSlotDesc.loadCount, ErrorLevel.trace);
            }
        }
    }

    private SlotDesc GetFreeServer()
    {
        int index = 0;
        int minLoadCnt = int.MaxValue;

        for (int i = 0; i < slots.Count; ++i)
        {
            SlotDesc slot = slots[i];
            // The strict comparison sends ties to the earliest server in the list.
            if (slot.loadCount < minLoadCnt)
            {
                minLoadCnt = slot.loadCount;
                index = i;
            }
        }

        return slots[index];
    }

    private SlotDesc FindSlot(int id)
    {
        for (int i = 0; i < slots.Count; ++i)
        {
            SlotDesc slot = slots[i];
            if (slot.slotId == id)
                return slot;
        }

        return null;
    }

    public bool CanLoad
    {
        get
        {
            // Also true before the first CreateSlot, since slots are filled lazily.
            if (slots.Count == 0)
                return true;

            int currentRequestCnt = 0;
            int totalRequestCount = slots.Count * MAX_DOWNLOADS_PER_SERVER;
            for (int i = 0; i < slots.Count; ++i)
                currentRequestCnt += slots[i].loadCount;

            // Example: two servers allow 6 concurrent loads, so a total count of 5 returns true
            // and 6 returns false.
            return currentRequestCnt < totalRequestCount;
        }
    }

    public void Enqueue(IBaseResource r)
    {
        waitQueue.Enqueue(r);
    }

    public IBaseResource Dequeue()
    {
        // Returns null on an empty queue instead of throwing.
        if (waitQueue.Count > 0)
            return waitQueue.Dequeue();

        return null;
    }
}
