/*
 * Creates Entity components under a scene object named EntitiesRoot and tracks them by an
 * increasing integer id. Ids come from a static counter, so they are unique across all manager
 * instances and are not reused after removal.
 */
using System.Collections.Generic;
using UnityEngine;

internal class EntityManager : IGameManager
{
    private GameObject _root;
    private Dictionary<int, Entity> _entities = new Dictionary<int, Entity>();

    public EntityManager(ILogger logger)
        :base(logger)
    {
        _root = GameObject.Find("EntitiesRoot");
    }

    private static int _ID = 0;

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Skips entries that Unity has already destroyed, since those compare equal to null. The
    /// GameObjects themselves are not destroyed here.
    /// </summary>
    public override void Dispose()
    {
        foreach(Entity entity in _entities.Values)
        {
            if(entity == null)
                continue;
            entity.Dispose();
        }
        _entities.Clear();
    }

    /// <summary>
    /// Ids start at 1 because the counter is incremented before use. The GameObject is named
    /// type_uniq_id, so uniq "rock" with id 3 gives "&lt;type&gt;_rock_3". A missing EntitiesRoot
    /// makes the parent assignment throw.
    /// </summary>
    public Entity CreateEntity(EntityType type, string uniq)
    {
        _ID++;
        
        string entityHash = getHash(type, uniq, _ID);
        
        GameObject go = new GameObject(entityHash);
        go.transform.parent = _root.transform;
        
        Entity newOne = go.AddComponent<Entity>();
        newOne.Id = _ID;
        newOne.EntityType = type;
        newOne.Uniq = uniq;
        
        _entities.Add(_ID, newOne);
        return newOne;
    }

    public Entity GetEntity(int id)
    {
        Entity entity = null;
        if(_entities.ContainsKey(id))
        {
            entity = _entities[id];
        }
        return entity;
    }

    public List<Entity> GetEntities(EntityType type)
    {
        List<Entity> entities = new List<Entity>();
        foreach(Entity e in _entities.Values)
        {
            if(e.EntityType == type)
                entities.Add(e);
        }
        return entities;
    }

    /// <summary>
    /// Passing the non-null root makes AttachToTransform set local position (0,0,-1) and unit scale
    /// before the object is deactivated.
    /// </summary>
    public void HideEntity(Entity ent)
    {
        ent.AttachToTransform(_root.transform);
        ent.gameObject.SetActive(false);
    }

    public void RemoveEntity(Entity e)
    {
        if(_entities.ContainsKey(e.Id))
        {
            _entities.Remove(e.Id);
        }
        e.Dispose();
        GameObject.Destroy(e.gameObject);
    }

    public void RemoveAllUnused()
    {
        List<Entity> entities = new List<Entity>();
        foreach(Entity e in _entities.Values)
        {
            if(e.CurrentBehaviour() == null)
            {
                entities.Add(e);
            }
        }

        // Candidates are gathered first because RemoveEntity removes from the dictionary, and
        // doing that inside the loop above would break the enumeration.
        entities.ForEach((e) => 
        {
            RemoveEntity(e);
        });
    }

    private string getHash(EntityType type, string uniqId, int id)
    {
        return string.Format("{0}_{1}_{2}", type, uniqId, id);
    }

    public override void Update()
    {

    }
}
