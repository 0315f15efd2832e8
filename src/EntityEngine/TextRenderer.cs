namespace EntityEngine
{
    /// <summary>
    /// Draws the entity's words centred on its place; while flashing it shows 2 frames of every 5,
    /// as CardRenderer does.
    /// </summary>
    public class TextRenderer : Renderer
    {
        private string text;
        private int count = 0;

        public TextRenderer(string text)
        {
            this.text = text;
        }

        public void draw(Entity e, World w)
        {
            if (e.flash && ++count > 2)
            {
                if (count == 5) count = 0;
                return;
            }
            w.drawString((int)e.x - w.xoffset - w.measureString(text) / 2, (int)e.y - w.yoffset, text);
        }
    }
}
