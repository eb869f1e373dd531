/*
 * A scene object that runs one swappable behaviour and can own a loaded visual. PushBehaviour
 * disposes the previous behaviour, creates the new one against this entity and activates it, and
 * Update forwards to it each frame. LoadView loads a resource asynchronously, and bundleOnReady
 * then instantiates the view as a child and sets Ready.
 */
using UnityEngine;

internal class Entity : MonoBehaviour
{
    public EntityType EntityType { get; set; }
    public string Uniq { get; set; }
    public int Id { get; set; }

    private Transform _cachedParentTransform;
    private IBehaviour _currentBehaviour;
    private bool _ready;
    private IResourceManager _resourceManager;
    private IResource _viewResource;
    private AudioSource audioSource;

    /// <summary>
    /// Runs before the first Update, so for entities made by EntityManager.CreateEntity this caches
    /// the entities root, which is assigned before AddComponent.
    /// </summary>
    private void Start()
    {
        _cachedParentTransform = gameObject.transform.parent;
    }

    private void Update()
    {
        if (_currentBehaviour != null)
        {
            _currentBehaviour.Update();
        }
    }

    public void Init(IResourceManager resourceManager)
    {
        _resourceManager = resourceManager;
    }

    public void PushBehaviour(IBehaviour behaviour, MultiProgress progress)
    {
        if (_currentBehaviour != null)
        {
            _currentBehaviour.Dispose();
        }
        _currentBehaviour = behaviour;
        _currentBehaviour.Create(this, progress);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// With no behaviour set, EntityManager.RemoveAllUnused will pick this entity for removal.
    /// </summary>
    public void RemoveBehaviour()
    {
        _currentBehaviour = null;
        gameObject.SetActive(false);
        AttachToTransform(_cachedParentTransform);
    }

    public IBehaviour CurrentBehaviour()
    {
        return _currentBehaviour;
    }

    public void Dispose()
    {
        if (_currentBehaviour != null)
        {
            _currentBehaviour.Dispose();
        }
        _cachedParentTransform = null;

        if (_viewResource != null && _resourceManager != null)
        {
            _resourceManager.Unload(_viewResource.Url);
            _viewResource = null;
            _resourceManager = null;
        }
        audioSource = null;
    }

    public bool Ready
    {
        get { return _ready; }
    }

    /// <summary>
    /// Stores the resource even when it is null. A null resource or an existing View marks the
    /// entity ready at once; otherwise Ready stays false until bundleOnReady runs, and it stays
    /// false if the load fails.
    /// </summary>
    public void LoadView(IResource bundle)
    {
        _viewResource = bundle;
        if (bundle == null || View != null)
        {
            _ready = true;
            return;
        }
        bundle.OnReady += bundleOnReady;
        bundle.OnError += bundleOnError;
        bundle.Load();
    }

    public GameObject View { get; private set; }

    private void bundleOnReady(object sender, System.EventArgs e)
    {
        IResource r = sender as IResource;
        // Both handlers are removed first so each load is handled only once.
        r.OnReady -= bundleOnReady;
        r.OnError -= bundleOnError;

        GameObject go = Instantiate(r.Data as Object, Vector3.zero, Quaternion.identity) as GameObject;
        go.transform.parent = gameObject.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        // An AudioSource is added when the prefab has none, so GetAudioSource returns a source
        // once this path has set Ready.
        audioSource = go.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = go.AddComponent<AudioSource>();
        }

        View = go;
        _ready = true;
    }

    private void bundleOnError(object sender, System.EventArgs e)
    {
        IResource r = sender as IResource;
        r.OnReady -= bundleOnReady;
        r.OnError -= bundleOnError;
    }

    /// <summary>
    /// A null parent returns the object to the cached parent and resets the whole hierarchy to the
    /// Default layer. Any other parent places it at local (0,0,-1) with unit scale and leaves
    /// layers unchanged.
    /// </summary>
    public void AttachToTransform(Transform parent)
    {
        if (parent == null)
        {
            gameObject.transform.parent = _cachedParentTransform;
            Utils3D.SetLayerRecursively(gameObject, LayerMask.NameToLayer(LayerUtils.DEFAULT));
        }
        else
        {
            gameObject.transform.parent = parent;
            gameObject.transform.localPosition = new Vector3(0, 0, -1);
            gameObject.transform.localScale = Vector3.one;
        }
    }

    public AudioSource GetAudioSource()
    {
        return audioSource;
    }
}
