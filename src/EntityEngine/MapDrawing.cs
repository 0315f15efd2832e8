using System;
using ConsoleEngine;
using TiledMax;

namespace EntityEngine
{
    /// <summary>
    /// Draws a map layer's tiles through the console. Tile ids count from 1 on the 32-tile-wide
    /// sprite sheet, and 0 is no tile. The window [sx, ex) x [sy, ey) is clamped to the map, since
    /// callers pass windows that run past its edges.
    /// </summary>
    public static class MapDrawing
    {
        public static void rawdraw(this Map m, int x, int y, int layer, ConsoleCore console)
        {
            rawdraw(m, x, y, layer, console, 0, 0, m.Width, m.Height);
        }

        public static void rawdraw(this Map m, int x, int y, int layer, ConsoleCore console, int sx, int sy, int ex, int ey)
        {
            rawdrawO(m, x, y, layer, console, sx, sy, ex, ey, 0);
        }

        public static void bgDraw(this Map m, int x, int y, int layer, ConsoleCore console, int sx, int sy, int ex, int ey)
        {
            rawdraw(m, x, y, layer, console, sx, sy, ex, ey);
        }

        /// <summary>
        /// Draws as rawdraw does with each tile id moved on by o, so a plate shows the tiles of its
        /// highlighted item.
        /// </summary>
        public static void rawdrawO(this Map m, int x, int y, int layer, ConsoleCore console, int sx, int sy, int ex, int ey, int o)
        {
            for (int row = Math.Max(0, sy); row < Math.Min(m.Height, ey); row++)
            {
                for (int col = Math.Max(0, sx); col < Math.Min(m.Width, ex); col++)
                {
                    int id = m.getTileId(col, row, layer);
                    if (id == 0) continue;
                    id += o - 1;
                    console.drawSprite(x + col * console.tile_s, y + row * console.tile_s, id % 32, id / 32);
                }
            }
        }
    }
}
