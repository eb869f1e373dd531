/*
 * Wraps a ground GameObject as a moving, fading tile with slots for decorations. The constructor
 * adds a GuiControl, whose OnUpdate drives fades, and a MoveControlEffect, whose finish event is
 * re-raised as OnMoveFinish. It then sorts direct children into small, big and huge decor holders
 * by tag. Decor is parented into holders as it is added, and the HaveFree flags tell callers when
 * a size is full. AlphaShow starts a fade that TransitionUpdate advances each frame, Pause freezes
 * both movement and fade, and Stop resets the tile for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

internal class GroundTile
{
    public event System.EventHandler OnMoveFinish;
    public event System.EventHandler OnFadeFinish;

    private const string SMALL_DECOR_HOLDER_TAG = "smallDecorHolder";
    private const string BIG_DECOR_HOLDER_TAG = "bigDecorHolder";
    private const string HUGE_DECOR_HOLDER_TAG = "hugeDecorHolder";
    private const string BOSS_HOLDER_NAME = "boss_holder";
    
    private MoveControlEffect moveEffect;
    private Vector3 targetPos;

    public GroundTileState State;

    private bool pause = false;
    private GuiControl RootControl;
    private bool inTransition = false;

    private Transform bossHolder;
    private GameObject groundObject;

    private List<GameObject> smallDecorHolders = new List<GameObject>();
    private List<GameObject> bigDecorHolders = new List<GameObject>();
    private List<GameObject> hugeDecorHolders = new List<GameObject>();

    public List<GameObject> smallDecorList = new List<GameObject>();
    public List<GameObject> bigDecorList = new List<GameObject>();
    public List<GameObject> hugeDecorList = new List<GameObject>();

    /// <summary>
    /// The fade clock advances startTime by frame deltas instead of reading Time.time, and it
    /// pushes finishTime back while paused, so paused frames do not count toward the fade.
    /// </summary>
    private float startTime = -1f;
    private float finishTime = -1f;
    /// <summary>
    /// Holds 1 while fading in and -1 while fading out, and multiplies the per-frame alpha step.
    /// </summary>
    private int transitionState = 1;
    private float transitionTime = 1f;
    
    private bool haveFreeSmallHolders = true;
    public bool HaveFreeSmallHolders
    {
        get { return haveFreeSmallHolders; }
        set { haveFreeSmallHolders = value; }
    }

    private bool haveFreeBigHolders = true;
    public bool HaveFreeBigHolders
    {
        get { return haveFreeBigHolders; }
        set { haveFreeBigHolders = value; }
    }

    private bool haveFreeHugeHolders = true;
    public bool HaveFreeHugeHolders
    {
        get { return haveFreeHugeHolders; }
        set { haveFreeHugeHolders = value; }
    }

    public GameObject GroundObject
    {
        get { return groundObject; }
        set { groundObject = value; }
    }

    private int id = -1;
    public int Id
    {
        get { return id; }
        set { id = value; }
    }

    private int posIndex = -1;
    public int PosIndex
    {
        get { return posIndex; }
        set { posIndex = value; }
    }

    public GroundTile(GameObject groundObject, int id)
    {
        this.id = id;
        GroundObject = groundObject;

        RootControl = GroundObject.AddComponent<GuiControl>();
        moveEffect = GroundObject.AddComponent<MoveControlEffect>();
        moveEffect.OnMoveFinish += onMoveFinish;

        var childCount = GroundObject.transform.childCount;
        // Only direct children are checked, in hierarchy order, and that order sets the order in
        // which decor holders are filled.
        for(int i = 0; i < childCount; i++)
        {
            Transform child = GroundObject.transform.GetChild(i);
            if(child.tag == SMALL_DECOR_HOLDER_TAG)
            {
                smallDecorHolders.Add(child.gameObject);
            }
            else if(child.tag == BIG_DECOR_HOLDER_TAG)
            {
                bigDecorHolders.Add(child.gameObject);
            }
            else if(child.tag == HUGE_DECOR_HOLDER_TAG)
            {
                hugeDecorHolders.Add(child.gameObject);
            }
        }
        // Null when the tile has no child named boss_holder.
        bossHolder = GroundObject.transform.FindChild(BOSS_HOLDER_NAME);
    }

    /// <summary>
    /// The nth small decor goes into the nth small holder. Callers must check HaveFreeSmallHolders
    /// first: once every holder is used, another call indexes past the holder list and throws.
    /// </summary>
    public void SetSmallDecor(GameObject go)
    {
        smallDecorList.Add(go);
        go.transform.parent = smallDecorHolders[smallDecorList.Count-1].transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        if(smallDecorList.Count == smallDecorHolders.Count)
        {
            haveFreeSmallHolders = false;
        }
    }

    public List<GameObject> GetSmallDecors()
    {
        return smallDecorList;
    }

    /// <summary>
    /// Only forgets the decor; the objects stay parented under the holders.
    /// </summary>
    public void ClearSmallDecor()
    {
        smallDecorList.Clear();
        haveFreeSmallHolders = true;
    }

    /// <summary>
    /// Fills big holders one by one, the same way SetSmallDecor fills small ones.
    /// </summary>
    public void SetBigDecor(GameObject go)
    {
        bigDecorList.Add(go);
        go.transform.parent = bigDecorHolders[bigDecorList.Count-1].transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        
        if(bigDecorList.Count == bigDecorHolders.Count)
        {
            haveFreeBigHolders = false;
        }
    }

    public List<GameObject> GetBigDecors()
    {
        return bigDecorList;
    }

    public void ClearBigDecor()
    {
        bigDecorList.Clear();
        haveFreeBigHolders = true;
    }

    /// <summary>
    /// Random.Range(0,100) yields 0..99, so values 51..99 (49 of 100) choose the second holder when
    /// there is one, and all other values choose the first. The holder does not depend on how many
    /// decors are already placed, so two can share one, while the flag still turns false when the
    /// count equals the holder count. At least one huge holder is required.
    /// </summary>
    public void SetHugeDecor(GameObject go)
    {
        hugeDecorList.Add(go);
        int rand = Random.Range(0, 100);
        int index = 0;
        if(rand > 50 && hugeDecorHolders.Count > 1)
        {
            index = 1;
        }
        go.transform.parent = hugeDecorHolders[index].transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;

        if(hugeDecorList.Count == hugeDecorHolders.Count)
        {
            haveFreeHugeHolders = false;
        }
    }

    public List<GameObject> GetHugeDecors()
    {
        return hugeDecorList;
    }

    public void ClearHugeDecor()
    {
        hugeDecorList.Clear();
        haveFreeHugeHolders = true;
    }

    /// <summary>
    /// The target is relative to the current local position: at (2,0,0), a shift of (-5,0,0) moves
    /// the tile to (-3,0,0).
    /// </summary>
    public void Move(Vector3 shiftPos, float moveTime)
    {
        if(moveEffect != null)
        {
            targetPos = GroundObject.transform.localPosition + shiftPos;
            moveEffect.Move(targetPos, moveTime);    
        }
    }

    /// <summary>
    /// The stored flag also freezes TransitionUpdate, so a fade and a move pause together.
    /// </summary>
    public void Pause(bool enable)
    {
        if(moveEffect != null)
        {
            moveEffect.Pause = enable;
        }
        pause = enable;
    }

    private void onMoveFinish(object sender, System.EventArgs e)
    {
        if (OnMoveFinish != null)
        {
            OnMoveFinish(this, System.EventArgs.Empty);
        }
    }

    public void Slowdown(float slowdownSpeed)
    {
        if(moveEffect != null)
        {
            moveEffect.Slowdown(slowdownSpeed);
        }
    }

    public void MoveConstantSpeed(Vector3 targetPos, float speed)
    {
        if(moveEffect != null)
        {
            moveEffect.MoveConstantSpeed(targetPos, speed);
        }
    }

    public Transform GetBossHolder()
    {
        return bossHolder;
    }

    /// <summary>
    /// Huge decor is left as it is.
    /// </summary>
    public void EnableDecor(bool enable)
    {
        for(int i = 0; i < smallDecorList.Count; i++)
        {
            smallDecorList[i].SetActive(enable);
        }
        for(int i = 0; i < bigDecorList.Count; i++)
        {
            bigDecorList[i].SetActive(enable);
        }
    }

    public void SetAlpha(float alpha)
    {
        // Includes inactive children, so hidden decor already has the same alpha when it is
        // re-enabled.
        SpriteRenderer[] sprites = RootControl.GetComponentsInChildren<SpriteRenderer>(true);
        for(int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = new Color(sprites[i].color.r, sprites[i].color.g, sprites[i].color.b, alpha);
        }
    }

    private void AddAlpha(float alpha)
    {
        SpriteRenderer[] sprites = RootControl.GetComponentsInChildren<SpriteRenderer>(true);
        for(int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = new Color(sprites[i].color.r, sprites[i].color.g, sprites[i].color.b, sprites[i].color.a + alpha);
        }
    }

    /// <summary>
    /// Restarting mid-fade unsubscribes the old handler first, so TransitionUpdate is never
    /// attached twice. Alpha snaps to the start value, 0 to show or 1 to hide, before the fade
    /// begins.
    /// </summary>
    public void AlphaShow(bool show, float time)
    {
        transitionTime = time;
        if(inTransition)
        {
            RootControl.OnUpdate -= TransitionUpdate;
        }
        transitionState = show ? 1 : -1;

        SetAlpha(show ? 0 : 1);
        startTime = Time.time;
        finishTime = Time.time + transitionTime;
        RootControl.OnUpdate += TransitionUpdate;

        inTransition = true;
    }

    private void TransitionUpdate(object sender, System.EventArgs e)
    {
        startTime += Time.deltaTime;
        if(pause)
        {
            finishTime += Time.deltaTime;
            return;
        }
        // On completion, alpha is snapped to its end value and OnFadeFinish is raised with a null
        // sender.
        if(startTime >= finishTime)
        {
            if(transitionState == 1)
            {
                SetAlpha(1);
                RootControl.OnUpdate -= TransitionUpdate;
                inTransition = false;

                if (OnFadeFinish != null)
                {
                    OnFadeFinish(null, System.EventArgs.Empty);
                }
            }
            else
            {
                SetAlpha(0);
                RootControl.OnUpdate -= TransitionUpdate;
                inTransition = false;

                if (OnFadeFinish != null)
                {
                    OnFadeFinish(null, System.EventArgs.Empty);
                }
            }
            return;
        }
        // Each frame adds or removes deltaTime/transitionTime of alpha. With a time of 0.5 and
        // 0.02 s frames, that is 0.04 per frame, about 25 frames in all. The final snap above
        // corrects any overshoot.
        AddAlpha(transitionState * Time.deltaTime / transitionTime);
    }

    /// <summary>
    /// Returns the tile to its resting state: no fade, full alpha, movement stopped, unpaused,
    /// State None, and PosIndex set back to Id.
    /// </summary>
    public void Stop()
    {
        RootControl.OnUpdate -= TransitionUpdate;
        inTransition = false;
        SetAlpha(1);
        if(moveEffect != null)
        {
            moveEffect.Stop();
        }
        State = GroundTileState.None;
        pause = false;
        PosIndex = Id;
    }

    /// <summary>
    /// Afterwards the decor lists are null, so the decor methods and EnableDecor can no longer be
    /// used on this tile.
    /// </summary>
    public void Dispose()
    {
        if(RootControl != null)
        {
            RootControl.OnUpdate -= TransitionUpdate;
        }

        if(moveEffect != null)
        {
            moveEffect.OnMoveFinish -= onMoveFinish;
            moveEffect.Dispose();
        }

        smallDecorHolders.Clear();
        bigDecorHolders.Clear();
        hugeDecorHolders.Clear();

        smallDecorList = null;
        bigDecorList = null;
        hugeDecorList = null;

        bossHolder = null;
        GroundObject = null;
    }
}
