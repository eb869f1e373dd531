/*
 * Loads the cursor texture through the resource manager when Start runs. After that, each frame
 * frees and shows the system cursor in the lobby, and locks and hides it in a level unless
 * IsPaused reports a pause. OnEnterLobby and OnEnterLevel set the state that Update reads. Update
 * does nothing until a form manager is present, either from the constructor or from
 * SetFormManager. OnFocus forces the lock back on when focus returns inside an unpaused level.
 */
using System;
using UnityEngine;

internal class CursorManager : IGameManager
{
    private enum State
    {
        Lobby,
        Level
    }

    /// <summary>
    /// Starts as Lobby, the enum's first value, so the cursor stays free until OnEnterLevel is
    /// called.
    /// </summary>
    private State state;
    private FormManager formManager;
    private ResourceManager resourceManager;
    private PathBuilder pathBuilder;

    public CursorManager( ILogger logger, FormManager formManager, ResourceManager resourceManager, PathBuilder pathBuilder )
        : base( logger )
    {
        this.formManager = formManager;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
    }

    /// <summary>
    /// The form manager is made after this manager (LevelManager, which it needs, takes this one).
    /// </summary>
    public void SetFormManager( FormManager formManager )
    {
        this.formManager = formManager;
    }

    public override void Start()
    {
        var cursor = resourceManager.GetPrefab( pathBuilder.GetCursorPath() );
        // Handlers are attached before Load so that a load which finishes during the call is still
        // seen.
        cursor.OnReady += OnCursorReady;
        cursor.OnError += OnCursorError;
        cursor.Load();
    }

    private void OnCursorReady( object sender, EventArgs e )
    {
        var resource = sender as IResource;
        if ( resource == null )
        {
            return;
        }
        // Both handlers are detached so that this resource calls back at most once.
        resource.OnReady -= OnCursorReady;
        resource.OnError -= OnCursorError;

        var texture = resource.Data as Texture2D;
        if ( texture != null )
        {
            // The hotspot is the top-left corner. Data that is not a Texture2D leaves the default
            // cursor in place.
            Cursor.SetCursor( texture, Vector2.zero, CursorMode.Auto );
        }
    }

    private void OnCursorError( object sender, EventArgs e )
    {
        var resource = sender as IResource;
        if ( resource != null )
        {
            resource.OnReady -= OnCursorReady;
            resource.OnError -= OnCursorError;
        }

        if ( Logger != null )
        {
            Logger.Send( "Can't load cursor", ErrorLevel.error );
        }
    }

    public override void Update()
    {
        if ( formManager == null )
        {
            return;
        }

        switch ( state )
        {
            case State.Lobby:
                LockCursor( false, false );
                break;
            case State.Level:
                if ( IsPaused() )
                {
                    LockCursor( false, false );
                }
                else
                {
                    LockCursor( true, false );
                }
                break;
        }
    }

    private bool IsPaused()
    {
        return false;
    }

    /// <summary>
    /// Writes a Screen property only when it differs from the target or when force is set. The
    /// cursor is shown exactly when it is not locked.
    /// </summary>
    private void LockCursor( bool locked, bool force )
    {
        if ( Screen.lockCursor != locked || force )
        {
            Screen.lockCursor = locked;
        }
        if ( Screen.showCursor != !locked || force )
        {
            Screen.showCursor = !locked;
        }
    }

    public void OnEnterLobby()
    {
        state = State.Lobby;
    }

    public void OnEnterLevel()
    {
        state = State.Level;
    }

    public override void OnFocus( bool focus )
    {
        // Losing focus changes nothing here.
        if ( focus && state == State.Level && !IsPaused() )
        {
            LockCursor( true, true );
        }
    }
}
