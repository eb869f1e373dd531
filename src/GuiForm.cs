/*
 * Base classes for UI windows (GuiForm) and embedded pieces (GuiFrame). Both put a GuiControl on
 * every object under their root and give TextMeshProUGUI objects a TextControl for localization. A
 * form receives its root in Init, starts hidden, and is toggled by Show and Hide. A frame gets its
 * instance from FormManager.GetFrame, reparents it, and destroys it in Dispose. MoveOnTop raises a
 * frame above its siblings, and RestoreSortingOrder puts it back.
 */
using System;
using UnityEngine;
using TMPro;

#region form

abstract class GuiForm
{
    #region properties

    protected GameObject Root { get; private set; }
    protected GuiControl RootControl { get; private set; }

    protected FormManager formManager;
    protected EntityManager entityManager;
    protected LocalizationManager localizationManager;
    protected PlayerPersistentData playerData;

    public bool IsOpen { get; private set; }

    public abstract GuiSceneType Scene { get; }
    public abstract FormType Type { get; }
    public abstract string PrefabName { get; }
    protected bool ignoreShowSound;
    public EventHandler CustomEvent;

    #endregion

    #region interface

    public GuiForm(FormManager formManager, EntityManager entityManager, PlayerPersistentData playerData)
    {
        this.formManager = formManager;
        this.entityManager = entityManager;
        this.playerData = playerData;
    }

    /// <summary>
    /// This is the path that sets up localization. Calling Init directly leaves localizationManager
    /// as it was.
    /// </summary>
    public virtual void PreInit(GameObject formRoot, LocalizationManager localizationManager)
    {
        this.localizationManager = localizationManager;
        Init(formRoot);
    }

    public virtual void Init(GameObject formRoot)
    {
        if (formRoot == null) return;

        Root = formRoot;
        // AttachToTree has just put a GuiControl on the root, so RootControl is non-null from here
        // on.
        RootControl = AttachToTree(formRoot);
        IsOpen = false;

        if (localizationManager != null)
        {
            TextMeshProUGUI[] texts = Root.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                // An existing TextControl is reused, so running Init again on the same root does
                // not stack components.
                TextControl tc = texts[i].gameObject.GetComponent<TextControl>();
                if (tc == null)
                {
                    tc = texts[i].gameObject.AddComponent<TextControl>();
                }
                
                // When localization is not ready yet, the TextControl is still attached but is not
                // applied here.
                if (localizationManager.Ready)
                {
                    tc.ApplyLocalization(localizationManager);
                }
            }
        }

        Root.SetActive(false);
    }

    /// <summary>
    /// Only drops references. The root GameObject is not destroyed here.
    /// </summary>
    public virtual void Dispose()
    {
        Root = null;
        RootControl = null;
    }

    protected GuiControl AttachToTree(GameObject obj)
    {
        if (obj == null) return null;

        // The array includes obj itself and inactive descendants, so the root always gets a
        // GuiControl and the final GetComponent finds it.
        Transform[] entireChild = obj.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < entireChild.Length; i++)
        {
            GameObject child = entireChild[i].gameObject;
            if (child != null && child.GetComponent<GuiControl>() == null)
            {
                child.AddComponent<GuiControl>();
            }
        }

        GuiControl Controls = obj.GetComponent<GuiControl>();
        return Controls;
    }

    public virtual void Show()
    {
        if (Root != null)
        {
            IsOpen = true;
            Root.SetActive(true);
            // Subclasses set ignoreShowSound to open without the sound.
            if (formManager != null && !ignoreShowSound)
            {
                formManager.PlaySound("open_windows");
            }
        }
    }

    public virtual void Hide()
    {
        if (Root != null)
        {
            // Hiding clears every CustomEvent subscriber, so handlers must be attached again after
            // each Show.
            CustomEvent = null;
            IsOpen = false;
            Root.SetActive(false);
        }
    }

    public virtual void PlayShowAnimation()
    {
    }

    public virtual void ResetShowAnimation()
    {
    }

    public virtual void OnFocus(bool focus)
    {
    }

    public virtual void OnBackButton()
    {
    }

    public virtual void ActivateTutorial(TutorialState tutorialState)
    {

    }

    #endregion
}

#endregion

#region frame

abstract class GuiFrame
{
    #region fields

    protected GameObject Root { get; private set; }
    protected GuiControl RootControl { get; private set; }
    protected FormManager formManager;
    protected LocalizationManager localizationManager;

    public abstract GuiSceneType Scene { get; }
    public abstract string PrefabName { get; }

    #endregion

    #region interface

    public GuiFrame(FormManager formManager)
    {
        this.formManager = formManager;
    }

    public GameObject SetItemFrame(Transform parent)
    {
        // If GetFrame returns null, Root becomes null and the method returns null without doing
        // anything else.
        Root = formManager.GetFrame(Scene, PrefabName);
        if (Root != null)
        {
            RootControl = AttachToTree(Root);

            // With worldPositionStays false, unit scale and zero position, the frame sits at the
            // parent's origin at its own size.
            Root.transform.SetParent(parent, false);
            Root.transform.localScale = Vector3.one;
            Root.transform.localPosition = Vector3.zero;

			/* InitControls should be overidding for frames  */
			InitFormControls();

			/* add text controls for form */
            if (localizationManager != null)
            {
                TextMeshProUGUI[] texts = Root.GetComponentsInChildren<TextMeshProUGUI>(true);
                for (int i = 0; i < texts.Length; i++)
                {
                    // Unlike GuiForm.Init, this always adds a new TextControl and applies
                    // localization without checking Ready.
                    TextControl tc = texts[i].gameObject.AddComponent<TextControl>();
                    tc.ApplyLocalization(localizationManager);
                }
            }
			
            return Root;
        }
        return null;
    }
	
	protected virtual void InitFormControls() {
	}
		
    public virtual void Dispose()
    {
        GameObject.Destroy(Root);

        RootControl = null;
        Root = null;
    }

    protected GuiControl AttachToTree(GameObject obj)
    {
        if (obj == null) return null;

        Transform[] entireChild = obj.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < entireChild.Length; i++)
        {
            GameObject child = entireChild[i].gameObject;
            if (child != null && child.GetComponent<GuiControl>() == null)
            {
                child.AddComponent<GuiControl>();
            }
        }

        GuiControl Controls = obj.GetComponent<GuiControl>();
        return Controls;
    }

    public virtual void Enable()
    {
        if (Root != null)
        {
            Root.SetActive(true);
        }
    }

    public virtual void Disable()
    {
        if (Root != null)
        {
            Root.SetActive(false);
        }
    }

    public bool Active
    {
        get
        {
            // Throws before SetItemFrame succeeds and after Dispose, because Root is null then.
            return Root.activeSelf;
        }
    }

    /// <summary>
    /// A nested Canvas with overrideSorting draws this frame above its siblings. A GraphicRaycaster
    /// is needed, or the nested canvas gets no clicks. An existing Canvas, such as one that
    /// RestoreSortingOrder turned back, is raised the same way.
    /// </summary>
    public virtual void MoveOnTop()
    {
        if (RootControl != null)
        {
            Canvas curCanvas = RootControl.GetComponent<Canvas>();
            if (curCanvas == null)
            {
                curCanvas = RootControl.gameObject.AddComponent<Canvas>();
            }
            curCanvas.overrideSorting = true;
            curCanvas.sortingOrder = 10;

            UnityEngine.UI.GraphicRaycaster gr = RootControl.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            if (gr == null)
            {
                RootControl.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            }
        }
    }

    public virtual void RestoreSortingOrder()
    {
        if (RootControl != null)
        {
            UnityEngine.UI.GraphicRaycaster gr = RootControl.gameObject.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            if (gr != null)
            {
            }

            Canvas curCanvas = RootControl.GetComponent<Canvas>();
            if (curCanvas != null)
            {
                // With overrideSorting off, the nested Canvas draws in its parent's order again.
                // The Canvas and the raycaster stay attached.
                curCanvas.overrideSorting = false;
                curCanvas.sortingOrder = 0;
            }

            // Leaves the root active, even if it was inactive before the call.
            Disable();
            Enable();
        }
    }

    #endregion
}

#endregion
