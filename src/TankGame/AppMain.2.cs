using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
    public class AppMain
    {
        public static string version = "0.0.1a";

        public static string err = "";

        public static void Main(string[] args)
        {
            new AppMain(args);
        }

        public AppMain(string[] args)
        {
            Director.Initialize();
            AudioManager.Initialize();

            Audio2.Initialize();
            Audio2.SystemMusic.SetVolume(0.3f);

            // Only back faces are culled, so any sprite quad wound the other way will not be
            // drawn.
            Director.Instance.GL.Context.Enable(EnableMode.CullFace);
            Director.Instance.GL.Context.CullFace( CullFaceMode.Back );

            // This loop has no exit. Each pass polls system events first, so input and lifecycle
            // state are current before the update and render steps read them.
            while (true)
            {
                SystemEvents.CheckEvents();
                Update();
                Render();
                
            }

			Director.Terminate();
        }

        public void Update()
        {
            // Query gamepad state
            var gamePadData = GamePad.GetData(0);

            Director.Instance.Update();
        }
        
        public void Render()
        {
            // Clear the screen
            Director.Instance.GL.Context.SetClearColor(0.5f, 0.5f, 0.5f, 1.0f);
            // The clear must come before Director.Render, or the frame would be drawn over the
            // last one's contents.
            Director.Instance.GL.Context.Clear();
            

            Director.Instance.Render();

            // Present the screen
            Director.Instance.GL.Context.SwapBuffers();
            // PostSwap is called only after SwapBuffers, so the Director's end-of-frame work runs
            // once the frame is presented.
            Director.Instance.PostSwap();

        }
    }
}
