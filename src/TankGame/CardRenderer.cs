using EntityEngine;

namespace TankGame
{
    /**
	 * While the card is flashing the count hides it on some frames so
	 * that it blinks.
	 */
	public class CardRenderer : Renderer
	{
		private int count = 0;
		
		public CardRenderer()
		{
		}

		public void draw(Entity e, EntityEngine.World w)
		{
			// When flashing, count runs 1 to 5 and the card is drawn only on counts 1 and 2, so it
			// is visible 2 of every 5 frames.
			if (e.flash && ++count > 2)
			{
				if (count == 5) count = 0;
			}
			else
			{
				// Entity x and y are centres, so half the size is subtracted to get the top-left
				// corner before applying the world scroll.
				int xPlace = (int)(e.x - (e.w / 2f)) - w.xoffset;
				int yPlace = (int)(e.y - (e.h / 2f)) - w.yoffset;
				w.console.drawSprite(xPlace, yPlace, 14, 3);
				w.console.drawSprite(xPlace, yPlace + 32, 14, 4);
			}
		}
	}
}
