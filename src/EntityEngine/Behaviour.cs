/*
 * Contract for entity logic that reports removals through two caller-supplied lists.
 */
using System.Collections.Generic;


namespace EntityEngine
{
    public interface Behaviour
    {
        void Perform(Entity e, World w, List<Behaviour> removeBehaviour, List<Entity> removeEntity);
    }
}
