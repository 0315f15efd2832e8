/*
 * Contract for drawing one entity within a given world.
 */
namespace EntityEngine
{
    public interface Renderer
    {
        void draw(Entity e, World w);
    }
}
