/*
 * Runs a boss view with a Mecanim Animator rather than sprite animation children. Create loads the
 * same boss and hit-effect bundles. Loading then waits for both, creates a separate snout marker
 * under the owner, finds the Animator, hides the view and goes directly to Idle with Ready true.
 * Appear reactivates the view and grows its scale from 0.3 to 1 over appearTransitionTime seconds.
 * Hit fires the animator's Hit trigger and stays in Hit until layer 0 settles back on a state
 * named idle.
 */
using System;
using UnityEngine;

class BossBehaviourAnimator : IBehaviour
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
    private State currentState = State.Loading;

    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private SoundManager soundManager;

    public BossData BossData { get { return bossData; } }

    private Animator bossAnimator;

    private GameObject bossGO;

    private AssetBundleResource hitEffect;
    private Vector3 startAppearScale = new Vector3(0.3f, 0.3f, 0.3f);
    private Vector3 targetAppearScale = new Vector3(1f, 1f, 1f);
    private float startAppearTime;
    private float startFade = 0.3f;
    private float endFade = 1f;
    private float appearTransitionTime = 2f;

    private ILogger logger;

    public BossBehaviourAnimator(ILogger logger, IResourceManager resourceManager, IPathBuilder pathBuilder,
        BossData bossData, SoundManager soundManager)
    {
        this.logger = logger;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.bossData = bossData;
        this.soundManager = soundManager;
        // Update does nothing until Create sets Loading.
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

    public override void Update()
    {
        base.Update();

        switch (currentState)
        {
            case State.Loading:
                // Waits for the hit-effect data as well as the owner. Because it leaves Loading in
                // the same frame, this setup runs only once.
                if (GetOwner().Ready && hitEffect != null && hitEffect.Data != null)
                {
                    bossGO = GetOwner().View;
                    Utils3D.SetLayerRecursively(bossGO, LayerMask.NameToLayer("Default"));
                    Transform[] transforms = bossGO.GetComponentsInChildren<Transform>(true);
                    foreach (Transform transform in transforms)
                    {
                        if (transform.gameObject.name == "snout")
                        {
                            // Builds a fresh object under the owner's own transform instead of
                            // using the view's snout, so effects attach to this marker.
                            GameObject snout = new GameObject("snout");
                            snout.transform.parent = GetOwner().gameObject.transform;
                            snout.transform.position = transform.position;
                            // Local position and scale are assigned after the world position, so
                            // they override it with the view snout's local values.
                            snout.transform.localPosition = transform.localPosition;
                            snout.transform.localScale = transform.localScale;
                            SnoutPosition = snout.transform;
                            break;
                        }
                    }

                    // Falls back to the view root so that ShowHitEffect always has a parent.
                    if (SnoutPosition == null)
                    {
                        SnoutPosition = bossGO.transform;
                    }

                    bossAnimator = bossGO.GetComponentInChildren<Animator>();

                    // The view stays hidden while the state is Idle, so the boss only becomes
                    // visible once Appear is called.
                    bossGO.SetActive(false);

                    ready = true;
                    currentState = State.Idle;
                }
                break;
            case State.StartAppear:
                if (!bossGO.activeSelf)
                {
                    bossGO.SetActive(true);
                }

                // Restarts from 0.3 scale on every Appear, even if the view was already full size.
                bossGO.transform.localScale = startAppearScale;
                startAppearTime = Time.time;
                currentState = State.Appear;
                break;
            case State.Appear:
                // Adds a time-scaled share of the 0.7 gap each frame; for example, a 0.02 s frame
                // with the 2 s transition adds 0.7 × 0.01 = 0.007 per axis.
                Vector3 scaleDelta = targetAppearScale - startAppearScale;
                Vector3 scaleDeltaSec = scaleDelta*(Time.deltaTime/appearTransitionTime);
                bossGO.transform.localScale += scaleDeltaSec;
                // Summed frame steps may not land exactly on 1, so the end of the transition snaps
                // the scale to the target.
                if (Time.time - startAppearTime > appearTransitionTime)
                {
                    bossGO.transform.localScale = targetAppearScale;
                    currentState = State.Idle;
                }
                break;
            case State.Idle:
                break;
            case State.Hit:
                // The hit counts as finished once layer 0 is not mid-transition and its current
                // state is named idle.
                bool end = !bossAnimator.IsInTransition(0) && bossAnimator.GetCurrentAnimatorStateInfo(0).IsName("idle");
                if (end)
                {
                    currentState = State.Idle;
                }
                break;
        }
    }

    public void Hit()
    {
        // During appear the trigger fires but the state is left alone, so the scaling can finish.
        // Outside appear, a hit moves to Hit, and repeated hits while in Hit are ignored.
        if (currentState == State.StartAppear || currentState == State.Appear)
        {
            bossAnimator.SetTrigger("Hit");
        }
        else if (currentState != State.Hit)
        {
            bossAnimator.SetTrigger("Hit");
            currentState = State.Hit;
        }

    }

    public void ShowHitEffect()
    {
        var effGO = UnityEngine.Object.Instantiate((hitEffect.Data as UnityEngine.Object), Vector3.zero, Quaternion.identity) as GameObject;
        // Puts the effect on the Default layer, the same layer that Loading gave the boss view.
        Utils3D.SetLayerRecursively(effGO, LayerMask.NameToLayer("Default"));
        SpriteRenderer renderer = effGO.GetComponentInChildren<SpriteRenderer>();
        if (renderer != null)
        {
            // Sets sorting order 11 on the first SpriteRenderer found, which draws it above lower
            // orders in the same sorting layer.
            renderer.sortingOrder = 11;
        }

        effGO.transform.parent = SnoutPosition;
        // Each offset runs from -1.0 to 0.9 in steps of 0.1 around the snout marker.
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
        // Only detaches from the owner through the base class; the snout marker and any effects
        // under it are left in place.
        base.Dispose();
    }
}
