/*
 * Plays a boss explosion built from a single effect prefab. Create loads the explosion bundle and
 * gives the owner no view bundle. Update moves from Loading to Wait once the prefab data exists,
 * and Ready is true from then on. Show switches to Appear: its first frame spawns a big boom and
 * plays the death sound, and later frames add half-size booms at random offsets until five exist.
 * The state then waits one second and, in Complete, destroys every boom. Each instance takes an id
 * from a static counter for GetUniqId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class ExplosionEffectBehaviour : IBehaviour
{
    private enum State
    {
        None,
        Loading,
        Wait,
        Appear,
        WaitShow,
        Complete
    }

    /// <summary>
    /// Small booms are due once Time.time passes smallBoomsCreationTime by more than this; at 0,
    /// the first small boom comes on the frame after the big boom.
    /// </summary>
    private const float SMALL_BOOMS_START_CREATION_DELAY = 0;
    /// <summary>
    /// Minimum spacing in seconds between small booms.
    /// </summary>
    private const float SMALL_BOOMS_CREATION_DELAY = 0.1f;
    private const float SHOW_END_DELAY = 1;
    private const int SMALL_BOOMS_MAX_COUNT = 5;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;

    private int id;
    
    private AssetBundleResource effectResource;
    private SoundManager soundManager;

    public ExplosionEffectBehaviour(IResourceManager resourceManager, IPathBuilder pathBuilder, SoundManager soundManager)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.soundManager = soundManager;

        // A static counter shared by all instances that only increments, so ids run 1, 2, 3 and so
        // on in construction order.
        _effectsCount++;
        id = _effectsCount;
    }

    private static int _effectsCount = 0;
    public override void Create(Entity owner, MultiProgress progress)
    {
        base.Create(owner, progress);
        effectResource = resourceManager.GetAssetBundle(pathBuilder.GetBossExplosionEffect()) as AssetBundleResource;
        progress.AddChildProgress(effectResource);

        owner.LoadView(null);
        effectResource.Load();
        // The Update code only reaches Loading from here; until Create runs, the state stays at
        // its default None and Ready is false.
        state = State.Loading;
    }

    private GameObject bigBoom;
    private List<GameObject> smallBooms;
    private float smallBoomsCreationTime;
    private float waitShowEndTime;

    public override void Update()
    {
        base.Update();

        switch (state)
        {
            case State.Loading:

                if (effectResource != null && effectResource.Data != null)
                {
                    state = State.Wait;
                }
                break;
            case State.Appear:
                if (bigBoom == null)
                {
                    bigBoom = createBoomEffect();
                    // Sorting order -1 draws the big boom behind renderers at order 0 in the same
                    // sorting layer.
                    SpriteRenderer renderer = bigBoom.GetComponentInChildren<SpriteRenderer>();
                    if (renderer != null)
                    {
                        renderer.sortingOrder = -1;
                    }
                    smallBoomsCreationTime = Time.time;
                    soundManager.SoundSourceController.PlaySound("death_boss");
                }
                else
                {
                    // The difference is negative once the current time is past the recorded time.
                    // The list is created on the first such frame, and the next check adds its
                    // first small boom in the same frame.
                    if (smallBooms == null && (smallBoomsCreationTime - Time.time) < SMALL_BOOMS_START_CREATION_DELAY)
                    {
                        smallBooms = new List<GameObject>();
                    }

                    if (smallBooms != null && (smallBoomsCreationTime - Time.time) < SMALL_BOOMS_START_CREATION_DELAY)
                    {
                        GameObject smallBoom = createBoomEffect();
                        smallBoom.transform.localPosition = new Vector3(UnityEngine.Random.Range(-10, 10)/10f, UnityEngine.Random.Range(-10, 10)/10f, 0);
                        smallBoom.transform.localScale = Vector3.one*0.5f;
                        smallBooms.Add(smallBoom);
                        // Pushes the next due time 0.1 s ahead, so five booms arrive at roughly 0,
                        // 0.1, 0.2, 0.3 and 0.4 s after the first.
                        smallBoomsCreationTime = Time.time + SMALL_BOOMS_CREATION_DELAY;

                        // After the fifth small boom, for example at t = 5.4, the wait ends at t =
                        // 6.4.
                        if (smallBooms.Count >= SMALL_BOOMS_MAX_COUNT)
                        {
                            state = State.WaitShow;
                            waitShowEndTime = Time.time + SHOW_END_DELAY;
                        }
                    }
                }

                break;
            case State.WaitShow:
                if ((waitShowEndTime - Time.time) < 0)
                {
                    state = State.Complete;
                }

                break;
            case State.Complete:

                if (bigBoom != null)
                {
                    GameObject.Destroy(bigBoom);
                }

                if (smallBooms != null)
                {
                    // Complete keeps running every frame, but nulling the fields afterward makes
                    // these destroys happen only once.
                    smallBooms.ForEach(x => GameObject.Destroy(x));
                }

                bigBoom = null;
                smallBooms = null;
                break;
        }
    }

    private GameObject createBoomEffect()
    {
        var effGO = UnityEngine.Object.Instantiate(effectResource.Data as UnityEngine.Object, Vector3.zero, Quaternion.identity) as GameObject;
        Utils3D.SetLayerRecursively(effGO, LayerMask.NameToLayer("UI"));
        // Booms are parented to the owner at its origin, on the UI layer set just above.
        effGO.transform.parent = GetOwner().gameObject.transform;
        effGO.transform.localPosition = Vector3.zero;
        return effGO;
    }

    public void Show()
    {
        // The first Appear frame instantiates effectResource.Data, so Show relies on Ready having
        // become true.
        state = State.Appear;
    }

    public bool Complete
    {
        get { return state == State.Complete; }
    }

    private State state;
    public override bool Ready
    {
        // Ready stays true through Wait, Appear, WaitShow and Complete.
        get { return state != State.Loading && state != State.None; }
    }

    public string GetUniqId()
    {
        return "explosion_" + id;
    }
}
