/*
 * Relays Unity's per-frame, render, mouse and application-focus callbacks for its GameObject as C#
 * events, so effect components and frames can attach handlers without deriving from MonoBehaviour.
 * OnUpdate is the event the effect classes use to animate. It also offers a depth-first lookup of
 * a descendant GuiControl by GameObject name and a recursive recolor of a whole subtree.
 */
using UnityEngine;
using TMPro;
using System;
using System.Reflection;
using UnityEngine.UI;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class GuiControl : MonoBehaviour
{
    /// <summary>
    /// Signature for OnAppFocus, which receives Unity's focus flag.
    /// </summary>
    public delegate void AppFocusHandler(bool isFocused);

    public event EventHandler OnUpdate;
    public event EventHandler OnRender;
    public event EventHandler onMouseDown;
    public event EventHandler onMouseUp;
    public event EventHandler onMouseEnter;
    public event EventHandler onMouseExit;

    public event EventHandler onDragStart;
    public event EventHandler onDragEnd;

    public event AppFocusHandler OnAppFocus;

    private Transform cachedTransform;

    /// <summary>
    /// Fetches the Transform on first access and caches it for later calls.
    /// </summary>
    public Transform Transform
    {
        get {
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    /// <summary>
    /// Depth-first search: it checks t itself, then each child and that child's subtree before the
    /// next sibling, so the first match in that order wins; it returns null when no node matches.
    /// </summary>
    private Transform GetChildWithName(Transform t, string name)
    {
        if (t.name == name)
        {
            return t;
        }

        foreach (Transform child in t)
        {
            if (child.name == name)
            {
                return child;
            }

            Transform tf = GetChildWithName(child, name);
            if (tf != null)
            {
                return tf;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when no node has the name or when the matching node has no GuiControl; the
    /// search includes this control's own GameObject.
    /// </summary>
    public GuiControl Find(string name)
    {
        Transform tf = GetChildWithName(Transform, name);
        if (tf != null)
        {
            return tf.gameObject.GetComponent<GuiControl>();
        }

        return null;
    }

    public void SetColor(Color color)
    {
        SetColor(color, Transform);
    }

    /// <summary>
    /// Recolors the Graphic components on every node in the subtree, whether or not the node
    /// carries a GuiControl.
    /// </summary>
    private static void SetColor(Color color, Transform t)
    {
        var graphics = t.gameObject.GetComponents<Graphic>();

        if (graphics != null)
        {
            foreach (var graphic in graphics)
            {
                graphic.color = color;
            }
        }

        foreach (Transform child in t)
        {
            SetColor(color, child);
        }
    }

    /// <summary>
    /// Every subscribed handler runs once per frame from Unity's Update; the null check skips the
    /// call when nothing is subscribed.
    /// </summary>
    void Update()
    {
        if (OnUpdate != null)
        {
            OnUpdate(this, System.EventArgs.Empty);
        }
    }

    void OnMouseDown()
    {
        if (onMouseDown != null)
        {
            onMouseDown(this, System.EventArgs.Empty);
        }
    }

    void OnMouseUp()
    {
        if (onMouseUp != null)
        {
            onMouseUp(this, System.EventArgs.Empty);
        }
    }

    void OnMouseEnter()
    {
        if (onMouseEnter != null)
        {
            onMouseEnter(this, System.EventArgs.Empty);
        }
    }

    void OnMouseExit()
    {
        if (onMouseExit != null)
        {
            onMouseExit(this, System.EventArgs.Empty);
        }
    }
    /// <summary>
    /// DragStart and DragEnd are not Unity built-in message names, so they raise the drag events
    /// only when something invokes them by name.
    /// </summary>
    void DragStart()
    {
        if (onDragStart != null)
        {
            onDragStart(this, System.EventArgs.Empty);
        }
    }

    void DragEnd()
    {
        if (onDragEnd != null)
        {
            onDragEnd(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Unity calls OnRenderObject after a camera has rendered the scene, so OnRender handlers run
    /// at that point.
    /// </summary>
    void OnRenderObject()
    {
        if (OnRender != null)
        {
            OnRender(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Forwards the flag Unity passes when the application gains focus (true) or loses it (false).
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (OnAppFocus != null)
        {
            OnAppFocus(focusStatus);
        }
    }
}
