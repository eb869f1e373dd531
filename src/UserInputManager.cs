/*
 * Game manager that keeps the entity manager, config and profiler it is given. Start and Dispose
 * pass through to the base class, and Update and the virtual form show and hide hooks have empty
 * bodies.
 */
using UnityEngine;

/// <summary>
/// Обработчик для ввода пользователя
/// </summary>
class UserInputManager : IGameManager
{
    EntityManager entityManager;
    protected AppConfig config;
    private Animator animator;
    private Profiler profiler;

    public UserInputManager(EntityManager entityManager, ILogger logger, AppConfig config, Profiler profiler)
        : base(logger)
    {
        this.entityManager = entityManager;
        this.config        = config;
        this.profiler      = profiler;
    }

    public static bool LagsOn = false;

    public override void Start()
    {
        base.Start();
    }
    /// <summary>
    /// The Conditional attribute removes calls to this method unless _DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("_DEBUG")]
    private void DebugMecanim()
    {
    }

    public override void Update()
    {
    }

    public virtual void OnShowForm(FormType formType)
    {
    }

    public virtual void OnHideForm(FormType formType)
    {
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
