// Stand-in for the Entitas library (not served): pools of entities that hold components by index,
// with only what the game's generated code calls. Pools and Pool are partial: the generated code
// in src/PaintTower/Entitas/Generated extends them.
using System;
using System.Collections.Generic;

namespace Entitas
{
    public interface IComponent { }

    public class Entity
    {
        private readonly Dictionary<int, IComponent> components = new Dictionary<int, IComponent>();

        public bool HasComponent(int index)
        {
            return components.ContainsKey(index);
        }

        public IComponent GetComponent(int index)
        {
            return components[index];
        }

        public Entity ReplaceComponent(int index, IComponent component)
        {
            components[index] = component;
            return this;
        }
    }

    public partial class Pool
    {
        private readonly List<Entity> entities = new List<Entity>();

        public Entity CreateEntity()
        {
            var entity = new Entity();
            entities.Add(entity);
            return entity;
        }

        /// <summary>Throws when the entity is not in the pool, as Entitas does.</summary>
        public void DestroyEntity(Entity entity)
        {
            if (entity == null || !entities.Remove(entity))
            {
                throw new InvalidOperationException("Entity is not in the pool");
            }
        }

        /// <summary>The one entity with the component, or null; more than one is an error.</summary>
        public Entity GetSingleEntity(int componentIndex)
        {
            Entity single = null;
            foreach (Entity entity in entities)
            {
                if (entity.HasComponent(componentIndex))
                {
                    if (single != null)
                    {
                        throw new InvalidOperationException("More than one entity has component " + componentIndex);
                    }
                    single = entity;
                }
            }
            return single;
        }
    }

    public partial class Pools
    {
        private static Pools instance;

        public static Pools sharedInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Pools();
                }
                return instance;
            }
        }
    }
}
