/// <summary>
/// Loads and caches the game's resources by URL: asset bundles, scene bundles, raw and XML files
/// (decrypted on request) and prefabs; unloads them by name, at once or from a queue.
/// </summary>
abstract class IResourceManager : IGameManager
{
    public IResourceManager(ILogger logger) : base(logger)
    {
    }

    public abstract IResource GetAssetBundle(string url, bool instantiate);

    public abstract IResource GetAssetBundle(string url);

    public abstract IResource GetSceneAssetBundle(string url, string sceneName, bool instantiate);

    public abstract IResource GetSceneAssetBundle(string url, string sceneName);

    public abstract IResource GetRawResource(string url, bool decrypt);

    public abstract IResource GetXML(string url);

    public abstract IResource GetStreamXml(string url, bool decrypt);

    public abstract IResource GetPrefab(string url);

    public abstract void Unload(string name);

    public abstract void AddToUnload(string name);

    public abstract void UnloadFromQueue();
}
