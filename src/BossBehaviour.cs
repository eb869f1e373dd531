/*
 * Drives a boss entity's sprite-animation view through a state machine that advances on each
 * Update. Create records the owner, requests the boss bundle keyed by BossData.GetUniqId as the
 * owner's view, starts loading the hit-effect bundle and registers both with the progress tracker.
 * While in Loading, Update looks for the snout transform and the idle and hit animation children,
 * hides every animation, and sets Ready once both animations and the effect data exist. Appear
 * shows idle and then reaches Idle after appearTransitionTime seconds. Hit swaps idle for the hit
 * animation until it stops playing.
 */
using System;
using UnityEngine;

class BossBehaviour : IBehaviour
{
    private enum State
    {
        None,
        Loading,
        StartAppear,
        Appear,
        Idle,
        Hit
    }

    private BossData bossData;
    /// <summary>
    /// The constructor resets this to None, so Update does nothing until Create switches to
    /// Loading.
    /// </summary>
    private State currentState = State.Loading;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private SoundManager soundManager;

    public BossData BossData { get { return bossData; } }

    private GameObject idleAnimation;
    private GameObject hitAnimation;

    private AssetBundleResource hitEffect;
    private Vector3 startAppearScale = new Vector3(0.3f, 0.3f, 0.3f);
    private Vector3 targetAppearScale = new Vector3(1f, 1f, 1f);
    private float startAppearTime;
    private float startFade = 0.3f;
    private float endFade = 1f;
    /// <summary>
    /// Length of the Appear state in seconds, measured from startAppearTime; for example, an Appear
    /// that starts at time 10.0 reaches Idle on the first Update after 12.0.
    /// </summary>
    private float appearTransitionTime = 2f;

    private ILogger logger;

    public BossBehaviour(ILogger logger, IResourceManager resourceManager, IPathBuilder pathBuilder,
        BossData bossData, SoundManager soundManager)
    {
        this.logger = logger;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.bossData = bossData;
        this.soundManager = soundManager;
        currentState = State.None;

        ready = false;

        SnoutPosition = null;
    }

    public override void Create(Entity owner, MultiProgress progress)
    {
        base.Create(owner, progress);
        currentState = State.Loading;

        ready = false;
        IResource resource = resourceManager.GetAssetBundle(pathBuilder.GetBossBundle(bossData.GetUniqId()));

        owner.LoadView(resource);


        hitEffect = resourceManager.GetAssetBundle(pathBuilder.GetBossHitEffect()) as AssetBundleResource;
        hitEffect.Load();

        // Both bundles count toward the caller's combined loading progress.
        progress.AddChildProgress(resource);
        progress.AddChildProgress(hitEffect);
    }

    public void Appear()
    {
        currentState = State.StartAppear;
    }


    private bool ready;
    public override bool Ready
    {
        get { return ready; }
    }


    public Transform SnoutPosition { get; private set; }

    /// <summary>
    /// The Loading branch runs every frame until Appear changes the state, so this flag keeps the
    /// layer change to a single pass.
    /// </summary>
    private bool _layerInited = false;

    public override void Update()
    {
        base.Update();
        switch (currentState)
        {
            case State.Loading:
                if (GetOwner().Ready)
                {
                    if (!_layerInited)
                    {
                        Utils3D.SetLayerRecursively(GetOwner().gameObject, LayerMask.NameToLayer("Boss"));
                        _layerInited = true;
                    }


                    // The search repeats on later frames while either animation is still missing,
                    // because the view may not yet have all its children.
                    if (hitAnimation == null || idleAnimation == null)
                    {
                        GameObject ownerGO = GetOwner().gameObject;
                        // Passing true includes inactive children, so objects hidden by an earlier
                        // pass are still found.
                        Transform[] transforms = ownerGO.GetComponentsInChildren<Transform>(true);
                        foreach (Transform transform in transforms)
                        {
                            if (transform.gameObject.name == "snout")
                            {
                                // The first transform named snout wins. If none exists,
                                // SnoutPosition stays null.
                                SnoutPosition = transform;
                                break;
                            }
                        }

                        SpriteAnimationController[] animations =
                            ownerGO.GetComponentsInChildren<SpriteAnimationController>(true);
                        foreach (SpriteAnimationController animation in animations)
                        {
                            switch (animation.gameObject.name)
                            {
                                case "idle":
                                    idleAnimation = animation.gameObject;
                                    break;
                                case "hit":
                                    hitAnimation = animation.gameObject;
                                    break;
                            }

                            // Every animation child starts hidden, including children named
                            // neither idle nor hit; only StartAppear shows idle again.
                            hideAnimation(animation.gameObject);
                        }
                    }
                }

                // Recomputed on every Loading frame. The state stays Loading even after ready
                // becomes true, until Appear is called.
                ready = hitAnimation != null && idleAnimation != null && hitEffect != null && hitEffect.Data != null;
                break;
            case State.StartAppear:
                showAnimation(idleAnimation);
                startAppearTime = Time.time;
                currentState = State.Appear;
                break;
            case State.Appear:
                // The idle animation already plays during Appear; this state only waits out the
                // transition time before settling in Idle.
                if (Time.time - startAppearTime > appearTransitionTime)
                {
                    currentState = State.Idle;
                }
                break;
            case State.Idle:
                break;
            case State.Hit:
                // The hit ends when its SpriteAnimationController reports that it is no longer
                // playing, and idle is then shown again.
                bool end = !hitAnimation.GetComponent<SpriteAnimationController>().Playing;
                if (end)
                {
                    hideAnimation(hitAnimation);
                    showAnimation(idleAnimation);
                    currentState = State.Idle;
                }
                break;
        }
    }

    public void Hit()
    {
        // A Hit while already in Hit changes nothing. A Hit during Appear or Loading jumps
        // straight to Hit and drops the appear timer.
        if (currentState != State.Hit)
        {
            hideAnimation(idleAnimation);
            showAnimation(hitAnimation);
            logger.Send("Boss Hit (currentState != State.Hit)");
            currentState = State.Hit;
        }
    }

    public void ShowHitEffect()
    {
        // Instantiates the loaded effect prefab, so it needs hitEffect.Data, which Ready includes.
        var effGO = UnityEngine.Object.Instantiate((hitEffect.Data as UnityEngine.Object), Vector3.zero, Quaternion.identity) as GameObject;

        // If Loading found no snout, SnoutPosition is null and the effect is left at the scene
        // root.
        effGO.transform.parent = SnoutPosition;
        // Integer Random.Range excludes its upper bound, so each offset runs from -1.0 to 0.9 in
        // steps of 0.1; for example, draws of -10 and 5 place the effect at (-1.0, 0.5, 0).
        effGO.transform.localPosition = new Vector3(UnityEngine.Random.Range(-10, 10)/10f, UnityEngine.Random.Range(-10, 10)/10f, 0);
        effGO.transform.localScale = Vector3.one;
        this.soundManager.SoundSourceController.PlaySound("gem_hit");
    }

    private void hideAnimation(GameObject go)
    {
        if (go != null && go.activeSelf)
        {
            go.SetActive(false);
        }
    }

    private void showAnimation(GameObject go)
    {
        if (go != null && !go.activeSelf)
        {
            go.SetActive(true);
        }


    }

    public override void Dispose()
    {
        Entity owner = GetOwner();
        if (owner != null)
        {
            // Removes every child of the snout, which includes the effects that ShowHitEffect
            // parented there.
            Transform snout = Utils3D.FindTransformByName(owner.transform, "snout");
            if (snout != null)
            {
                for (int i = 0, count = snout.childCount; i < count; i++)
                {
                    // Always takes child 0. Count was captured before the loop, and each detach
                    // shifts the remaining children down by one.
                    Transform transform = snout.GetChild(0);
                    // Detaching first drops the child from childCount at once, because Destroy
                    // only takes effect later in the frame.
                    transform.parent = null;
                    UnityEngine.Object.Destroy(transform.gameObject);
                }
            }
        }



        // Runs last because the base class clears the owner, after which GetOwner could no longer
        // reach the snout.
        base.Dispose();
    }
}
