/*
 * Downloads and applies an over-the-air resource bundle as a state machine that the owner must
 * drive by calling Update every frame after Download. If a saved update.xml already exists,
 * Download skips all network work and raises OnReady at once. Otherwise update.xml is fetched, its
 * "base" entry picks a zip that WebClient downloads on its own threads, and a thread-pool worker
 * checks the zip's CRC and unpacks it. The worker threads and Update share only the progress,
 * complete and error fields, always under lock(this). On success the xml is saved, unused assets
 * are unloaded and OnReady fires; any failure goes to setErrorState, which parks the machine in
 * Idle and raises OnError.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using UnityEngine;

/*
* OTA resources update manager. Downloads and applies resource bundles using worker threads.
*/
class MobileUpdateManager : IGameManager
{
    #region VARS

    /// <summary>
    /// Filled from the attributes of the "base" element: name becomes zipName, crc becomes crc and
    /// checkinfo becomes xmlName; any attribute that is absent stays null.
    /// </summary>
    class BundleInfo
    {
        public string zipName;
        /// <summary>
        /// Hex text compared, ignoring case, with the CRC-32 computed in checkBundleCrc.
        /// </summary>
        public string crc;
        public string xmlName;
    }

    /*
     * Manager`s states.
     */
    enum State
    {
        /// <summary>
        /// Update does nothing in Idle, which is both the starting state and the state after an
        /// error or a finished run.
        /// </summary>
        Idle,
        LoadXml,
        LoadBundle,
        UnzipBundle,
        Clean,
        /// <summary>
        /// Lasts one Update call: startGame runs, then the machine returns to Idle.
        /// </summary>
        Game
    }

    private PathBuilder pathBuilder;
    private ISystemHelper systemHelper;
    private LoadingScreen loadingScreen;

    private BundleInfo currentBundleInfo;
    private XmlDocument currentBundleXml;
    private AsyncOperation unloadOp;

    WWW updateXmlRequest;
    System.Net.WebClient downloadBundleClient;

    /// <summary>
    /// Read and written only by Download, Update and their helpers, never by the worker threads.
    /// </summary>
    private State state;

    /*
     * Clean some resources after load new bundle.
     */
    bool unloadUnusedAssets = false;

    /*
     * When bundle from server has downloaded into hard drive we are need to unzip it. This is synchronous operation visually lock updater screen.
     * Therefore let's unzip it in separate working thread.
     */
    bool unzipBundleComplete = false;
    /// <summary>
    /// This and the next four fields are written by WebClient or thread-pool callbacks and read by
    /// Update, so every access from those threads goes through lock(this).
    /// </summary>
    string unzipBundleError = null;
    int unzipBundleTotalProgress = 0;
    bool loadBundleComplete = false;
    int loadBundleTotalProgress = 0;
    string loadBundleError = null;

    #endregion

    #region PUBLIC_API

    public MobileUpdateManager(PathBuilder pathBuilder, ISystemHelper systemHelper, LoadingScreen loadingScreen, ILogger logger) : base(logger)
    {
        this.pathBuilder = pathBuilder;
        this.systemHelper = systemHelper;
        this.loadingScreen = loadingScreen;
    }

    public event EventHandler OnReady;
    public event EventHandler OnError;

    /// <summary>
    /// Call once, then keep calling Update until OnReady or OnError is raised.
    /// </summary>
    public void Download()
    {
        string bundleXmlFile = pathBuilder.GetUpdateBundleXml();
        // The xml file is saved only after a bundle unzips successfully, so its presence means a
        // bundle was applied earlier and nothing needs downloading.
        if (File.Exists(bundleXmlFile))
        {
            if (Logger != null)
                Logger.Send("MobileUpdateManager: found applied resource bundle - " + bundleXmlFile);

            startGame();
            return;
        }

        string bundleXmlRequestUrl = pathBuilder.GetUpdateBundleXmlUrl();

        if (Logger != null)
            Logger.Send("MobileUpdateManager: start donloading update.xml, url - " + bundleXmlRequestUrl);

        // Released again in startGame.
        if (systemHelper != null)
            systemHelper.KeepForeground(true);

        state = State.LoadXml;

        this.loadingScreen.SetLoadingPercent(0);
        this.loadingScreen.SetProgressBarText("resources_check_progress");
        this.loadingScreen.SetLoadingHint("downloading_content");

        // WWW runs the request in the background; the LoadXml case of Update polls isDone each
        // frame.
        updateXmlRequest = new WWW(bundleXmlRequestUrl);
    }

    /// <summary>
    /// Runs on a thread-pool thread. The CRC check comes first so a damaged download is never
    /// unpacked. Any exception is kept as text, and the complete flag and error are set inside one
    /// lock so Update never sees completion without the matching error.
    /// </summary>
    void startUnzip(object objState)
    {
        string exceptionStr = null;

        try
        {
            exceptionStr = checkBundleCrc();
            if (exceptionStr == null)
                FileUtils.Unzip(pathBuilder.GetZipBundlePath(currentBundleInfo.zipName), pathBuilder.GetUnZipBundlePath(), null, onZipProgress);
        }
        catch (System.Exception e)
        {
            exceptionStr = e.ToString();
        }

        lock (this)
        {
            unzipBundleComplete = true;
            unzipBundleError = exceptionStr;
        }
    }

    /// <summary>
    /// Called from the unzip worker; only the latest value is kept, for Update to show.
    /// </summary>
    void onZipProgress(int zipProgress)
    {
        lock (this)
        {
            unzipBundleTotalProgress = zipProgress;
        }
    }

    #endregion

    BundleInfo parseBundleInfo(XmlNode elem)
    {
        BundleInfo info = new BundleInfo();

        foreach (XmlAttribute attr in elem.Attributes)
        {
            switch (attr.Name)
            {
                case "name": info.zipName = attr.Value; break;
                case "crc": info.crc = attr.Value; break;
                case "checkinfo": info.xmlName = attr.Value; break;
            }
        }

        return info;
    }

    /// <summary>
    /// Only the "base" children of top-level "update" nodes count; if there are several, the last
    /// one wins, and the result is null when there are none.
    /// </summary>
    BundleInfo getResourceBundleInfo(XmlDocument updateXml)
    {
        BundleInfo bundleInfo = null;

        foreach (XmlNode node in updateXml)
        {
            if (node.Name == "update")
                foreach (XmlNode update in node.ChildNodes)
                    if (update.Name == "base")
                        bundleInfo = parseBundleInfo(update);
        }

        return bundleInfo;
    }

    /*
     * Null when the downloaded bundle's CRC-32 is the one update.xml names, else the error.
     */
    string checkBundleCrc()
    {
        ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        // The whole zip is read into memory to compute the checksum.
        crc32.Update(File.ReadAllBytes(pathBuilder.GetZipBundlePath(currentBundleInfo.zipName)));
        // "x8" gives eight lowercase, zero-padded hex digits, so 6699 (0x1A2B) becomes "00001a2b"
        // and only an equally padded value in update.xml will match.
        string crc = crc32.Value.ToString("x8");

        if (string.Equals(crc, currentBundleInfo.crc, StringComparison.OrdinalIgnoreCase))
            return null;

        return String.Format("bundle crc - {0}, update.xml crc - {1}", crc, currentBundleInfo.crc);
    }

    /// <summary>
    /// Setting Idle stops further Update work; OnError is raised synchronously before this returns.
    /// </summary>
    private void setErrorState(string error, string errorInfo)
    {
        if (Logger != null)
            Logger.Send(error, errorInfo, ErrorLevel.error);

        this.loadingScreen.SetProgressBarText("error_occurred");
        this.loadingScreen.SetErrorText("resources_download_error");

        state = State.Idle;

        if (OnError != null)
            OnError(this, EventArgs.Empty);
    }

    public override void Update()
    {
        switch (state)
        {
            case State.LoadXml:

                if (!updateXmlRequest.isDone)
                {
                    // WWW progress runs from 0 to 1, so 0.42 is shown as 42.
                    this.loadingScreen.SetLoadingPercent((int)(updateXmlRequest.progress * 100));
                    return;
                }

                if (string.IsNullOrEmpty(updateXmlRequest.error))
                {
                    if (Logger != null)
                        Logger.Send("MobileUpdateManager: update.xml was downloaded successfully");

                    try
                    {
                        if (string.IsNullOrEmpty(updateXmlRequest.error))
                        {
                            currentBundleXml = new XmlDocument();

                            currentBundleXml.LoadXml(updateXmlRequest.text);
                            currentBundleInfo = getResourceBundleInfo(currentBundleXml);

                            // Reached when update.xml parses but has no base element.
                            if (currentBundleInfo == null)
                            {
                                setErrorState("MobileUpdateManager: error parcing update xml", "currentBundleInfo == null");
                                return;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        setErrorState("MobileUpdateManager: error parcing update xml", e.ToString());
                        return;
                    }

                    // The folder is recreated empty so files from an earlier attempt cannot mix
                    // with the new download.
                    string zipFolder = pathBuilder.GetZipBundleFolder();
                    if (Directory.Exists(zipFolder))
                        Directory.Delete(zipFolder, true);
                    Directory.CreateDirectory(zipFolder);

                    string bundleUrl = pathBuilder.GetZipBundleUrl(currentBundleInfo.zipName);
                    string zipPath = pathBuilder.GetZipBundlePath(currentBundleInfo.zipName);

                    if (Logger != null)
                        Logger.Send(String.Format("MobileUpdateManager: start downloading resource bundle via WebClient, url - {0}, local file - {1}", bundleUrl, zipPath));

                    // The flags are reset before DownloadFileAsync starts, while no callback can
                    // be writing them yet.
                    state = State.LoadBundle;
                    loadBundleComplete = false;
                    loadBundleTotalProgress = 0;

                    this.loadingScreen.SetLoadingPercent(0);
                    this.loadingScreen.SetProgressBarText("resources_download_progress");

                    // WebClient raises these events on other threads, which is why both handlers
                    // take the lock.
                    downloadBundleClient = new System.Net.WebClient();
                    downloadBundleClient.DownloadFileCompleted += webClientOnDownloadFileCompleted;
                    downloadBundleClient.DownloadProgressChanged += webClientOnDownloadProgressChanged;
                    downloadBundleClient.DownloadFileAsync(new Uri(bundleUrl), zipPath);
                }
                else
                {
                    // ошибка загрузки с сервера
                    string err = String.Format("file url - {0}, error - {1}", updateXmlRequest.url, updateXmlRequest.error);
                    setErrorState("MobileUpdateManager: xml bundle loading failed", err);
                }
                updateXmlRequest.Dispose();
                updateXmlRequest = null;

                break;
            case State.LoadBundle:

                // The three values are copied inside one lock so they describe the same moment.
                bool bundleComplete = false;
                int zipProgress = 0;
                string loadError = null;

                lock (this)
                {
                    bundleComplete = loadBundleComplete;
                    zipProgress = loadBundleTotalProgress;
                    loadError = loadBundleError;
                }

                if (bundleComplete == true)
                {
                    if (string.IsNullOrEmpty(loadError))
                    {
                        state = State.UnzipBundle;
                        unzipBundleComplete = false;
                        unzipBundleTotalProgress = 0;

                        this.loadingScreen.SetLoadingPercent(0);
                        this.loadingScreen.SetProgressBarText("resources_apply_progress");

                        // Unzipping off the main thread keeps the loading screen drawing and its
                        // progress moving.
                        ThreadPool.QueueUserWorkItem(startUnzip);
                    }
                    else
                        setErrorState("MobileUpdateManager: resource bundle loading failed", loadError);

                    // The client is disposed once completion is seen, on both the success and the
                    // failure path.
                    downloadBundleClient.Dispose();
                    downloadBundleClient = null;
                }
                else
                    this.loadingScreen.SetLoadingPercent(zipProgress);

                break;

            case State.UnzipBundle:

                bool zipComplete = false;
                int unzipProgress = 0;
                string unzipError = null;

                lock (this)
                {
                    zipComplete = unzipBundleComplete;
                    unzipProgress = unzipBundleTotalProgress;
                    unzipError = unzipBundleError;
                }

                if (zipComplete == true)
                {
                    if (string.IsNullOrEmpty(unzipBundleError))
                    {
                        // The xml is saved only after the zip is removed, so the marker that
                        // Download checks appears last.
                        Directory.Delete(pathBuilder.GetZipBundleFolder(), true);
                        currentBundleXml.Save(pathBuilder.GetUpdateBundleXml());
                        currentBundleXml = null;

                        unloadUnusedAssets = true;

                        state = State.Clean;
                    }
                    else
                    {
                        // The zip's size is added to the error text, or 0 if the file is gone.
                        long fileSize = 0;
                        string zipPath = pathBuilder.GetZipBundlePath(currentBundleInfo.zipName);
                        if (File.Exists(zipPath))
                        {
                            FileInfo finfo = new FileInfo(zipPath);
                            fileSize = finfo.Length;
                        }

                        setErrorState("MobileUpdateManager: apply bundle error", "bundle size - " + fileSize + Environment.NewLine + unzipBundleError);
                    }
                }
                else
                    this.loadingScreen.SetLoadingPercent(unzipProgress);

                break;

            case State.Clean:
                // clean may need several frames, and this case repeats until it moves on to Game.
                clean();
                break;

            case State.Game:
                startGame();
                state = State.Idle;
                break;
        }
    }

    /// <summary>
    /// The percentage comes from WebClient's own calculation of bytes received against total size.
    /// </summary>
    private void webClientOnDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
    {
        lock (this)
        {
            loadBundleTotalProgress = e.ProgressPercentage;
        }
    }

    /// <summary>
    /// Completion is flagged even on error or cancel; Update tells these apart by whether
    /// loadBundleError is set.
    /// </summary>
    private void webClientOnDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        lock (this)
        {
            loadBundleComplete = true;

            if (e.Error != null)
            {
                loadBundleError = e.Error.ToString();
            }
            else
                if (e.Cancelled)
            {
                loadBundleError = "Asynchronous operation has been canceled";
            }
        }
    }

    /// <summary>
    /// The first call starts UnloadUnusedAssets; later frames poll the operation. When it finishes,
    /// a collection runs, finalizers are awaited and a second collection frees what the finalizers
    /// released, then the state moves to Game.
    /// </summary>
    private void clean()
    {
        if (unloadUnusedAssets)
        {
            if (Logger != null)
                Logger.Send("MobileUpdateManager: unloadUnusedAssets");

            unloadOp = UnityEngine.Resources.UnloadUnusedAssets();
            unloadUnusedAssets = false;
        }

        if (unloadOp != null && unloadOp.isDone)
        {
            if (Logger != null)
                Logger.Send("MobileUpdateManager: GC.Collect()");

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            state = State.Game;
        }
    }

    /// <summary>
    /// Reached straight from Download when a bundle was already applied, or from the Game state
    /// after a fresh one.
    /// </summary>
    private void startGame()
    {
        if (systemHelper != null)
            systemHelper.KeepForeground(false);

        if (Logger != null)
            Logger.Send("MobileUpdateManager: all done, start the game");

        if (OnReady != null)
            OnReady(this, EventArgs.Empty);
    }
}
