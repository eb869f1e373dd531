/*
 * Base for behaviours attached to an Entity. Create records the owner, Update and LateUpdate are
 * empty hooks, and Dispose asks the owner to remove its behaviour and then forgets the owner.
 */
using UnityEngine;

abstract class IBehaviour
{
    private Entity _owner;

    public abstract bool Ready { get; }

    public virtual void Create(Entity owner, MultiProgress progress)
    {
        _owner = owner;
    }

    public virtual void Update()
    {
    }

    public virtual void LateUpdate()
    {
    }

    public Entity GetOwner()
    {
        return _owner;
    }

    public virtual void Dispose()
    {
        if (_owner != null)
        {
            _owner.RemoveBehaviour();
        }
        // After Dispose, GetOwner returns null until Create runs again.
        _owner = null;
    }
}
