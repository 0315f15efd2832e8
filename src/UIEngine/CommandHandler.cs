using EntityEngine;

namespace UIEngine
{
    /// <summary>
    /// Receives numeric commands from dialogs and text views, such as World.CMD_LOAD_MAP
    /// and World.CMD_MENU.
    /// </summary>
    public interface CommandHandler
    {
        void handle(int command, int val, World w);
    }
}
