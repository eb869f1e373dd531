/*
 * Controls a pet entity's sprite animations. Create clears ready, enters Loading and requests the
 * pet bundle named by PetData.GetUniqId as the owner's view. Once the owner is ready, Update puts
 * the hierarchy on the UI layer, picks out the idle, win and attack children, hides every
 * animation and goes to Idle with Ready true. Show, Attack and Win each change which child is
 * visible. Only Attack has an end that Update detects, returning to idle when its animation stops.
 */
using UnityEngine;

class PetBehaviour : IBehaviour
{
    private enum State
    {
        None,
        Loading,
        Idle,
        Attack,
        Win,
    }

    /// <summary>
    /// The constructor resets this to None, so Update does nothing until Create sets Loading.
    /// </summary>
    private State currentState = State.Loading;

    IResourceManager resourceManager;
    IPathBuilder pathBuilder;
    PetData petData;
    private ILogger logger;

    public PetData PetData
    {
        get { return petData; }
    }

    private GameObject idleAnimation;
    private GameObject attackAnimation;
    private GameObject winAnimation;

    public PetBehaviour(IResourceManager resourceManager, IPathBuilder pathBuilder, PetData petData, ILogger logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.petData = petData;
        ready = false;
        currentState = State.None;
        this.logger = logger;
    }

    private bool ready;

    public override void Create(Entity owner, MultiProgress progress)
    {
        base.Create(owner, progress);
        ready = false;
        currentState = State.Loading;
        IResource resource = resourceManager.GetAssetBundle(pathBuilder.GetPetBundle(petData.GetUniqId()));

        owner.LoadView(resource);

        progress.AddChildProgress(resource);
    }


    public override void Update()
    {
        base.Update();

        switch (currentState)
        {
            case State.Loading:
                // Scans only once, unlike the boss. Any child that is missing stays null, and the
                // hide and show helpers skip null.
                if (GetOwner().Ready)
                {
                    GameObject ownerGO = GetOwner().gameObject;
                    Utils3D.SetLayerRecursively(ownerGO, LayerMask.NameToLayer("UI"));
                    SpriteAnimationController[] animations =
                        ownerGO.GetComponentsInChildren<SpriteAnimationController>(true);
                    foreach (SpriteAnimationController animation in animations)
                    {
                        switch (animation.gameObject.name)
                        {
                            case "idle":
                                idleAnimation = animation.gameObject;
                                break;
                            case "win":
                                winAnimation = animation.gameObject;
                                break;
                            case "attack":
                                attackAnimation = animation.gameObject;
                                break;
                        }

                        // Every animation ends up hidden, so nothing is visible after loading
                        // until Show, Attack or Win is called.
                        hideAnimation(animation.gameObject);
                    }

                    ready = true;
                    currentState = State.Idle;
                }
                break;
            case State.Attack:
                // Returns to idle at once if no "attack" child was found, since Attack sets this state regardless.
                SpriteAnimationController attackAnimator = attackAnimation == null ? null : attackAnimation.GetComponent<SpriteAnimationController>();
                bool end = attackAnimator == null ? true : !attackAnimator.Playing;
                if (end)
                {
                    // Logs the playing flag, which is always false at this point because the
                    // branch only runs once playing has stopped.
                    logger.Send("goIdle - attackAnimator.Playing - " + (attackAnimator != null && attackAnimator.Playing));
                    hideAnimation(attackAnimation);
                    showAnimation(idleAnimation);
                    currentState = State.Idle;
                }
                break;
            case State.Idle:
                break;
            case State.Win:
                break;
        }
    }

    public void Show()
    {
        // Returns to idle from any state, including the middle of an attack or a win.
        currentState = State.Idle;

        hideAnimation(winAnimation);
        hideAnimation(attackAnimation);
        showAnimation(idleAnimation);
    }

    public void Attack()
    {
        // Repeated attacks while the attack animation is showing are ignored.
        if (currentState != State.Attack)
        {
            hideAnimation(idleAnimation);
            hideAnimation(winAnimation);
            showAnimation(attackAnimation);
            currentState = State.Attack;
        }
    }

    public void Win()
    {
        hideAnimation(idleAnimation);
        hideAnimation(attackAnimation);
        showAnimation(winAnimation);

        // Update never ends Win; the pet stays in it until Show or Attack is called.
        currentState = State.Win;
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

    public override bool Ready
    {
        get { return ready; }
    }
}
