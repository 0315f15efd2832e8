using EntityEngine;

namespace UIEngine
{
    /// <summary>
    /// Receives numeric commands from dialogs and text views, such as 101 and 103.
    /// </summary>
    public interface CommandHandler
    {
        void handle(int command, int val, World w);
    }
}
