using ConsoleEngine;

namespace EntityEngine
{
    public class WideSpriteRenderer : Renderer
    {
        public void draw(Entity e, World w)
        {
            // While flashing, frames 3 to 5 of every five are skipped to make the sprite blink.
            if (e.flash)
            {
                if (++count > 2)
                {
                    if (count == 5) count = 0;
                    return;
                }
            }
            int x = (int)(e.x - e.w / 2) - w.xoffset;
            int y = (int)(e.y - e.h / 2) - w.yoffset;
            // The frame advances every draw; ten draws per tile, wrapping after frameMax.
            e.frame++;
            if (e.frame / 10 > e.frameMax) e.frame = 0;
            // The second half sits one tile to the right, using the next tile column; facing left,
            // the mirrored halves swap sides.
            int l = e.faceLeft ? 1 : 0;
            w.console.drawSprite(x, y, e.tilex + e.frame / 10 + l, e.tiley, e.faceLeft, e.yflip);
            w.console.drawSprite(x + (int)e.w, y, e.tilex + e.frame / 10 + 1 - l, e.tiley, e.faceLeft, e.yflip);
        }

        private int count;
    }
    
}
