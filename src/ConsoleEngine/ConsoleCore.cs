/*
 * Wraps the GameEngine2D Director in a small fixed-resolution console. frameStart clears the
 * scene, starts the frame stopwatch and opens fresh sprite batches. The drawSprite calls then
 * queue atlas tiles in top-left pixel coordinates. render draws those batches into a 480x272
 * off-screen texture, then draws that texture across the whole viewport through ConsoleShader, and
 * frameEnd sleeps out the rest of the frame. The fade methods run that loop themselves while
 * stepping shader uniforms, and music and sound effects are loaded once and played by index.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

using System.Threading;
using System.Diagnostics;

namespace ConsoleEngine
{
	public class ConsoleCore
	{
		// smallest (480x272) to largest (1280x720)
		private const int SCREEN_MODE_WINDOW_PERFECT_GB		= 0;
		private const int SCREEN_MODE_WINDOW_PERFECT_BLACK	= 1;
		private const int SCREEN_MODE_WINDOW_PERFECT_ART	= 2;
		private const int SCREEN_MODE_WINDOW_TALL_ART		= 3;
		private const int SCREEN_MODE_WINDOW_TALL			= 4;
		private const int SCREEN_MODE_FULL					= 5;
		
		/// <summary>
		/// Animation counter handed to the shader; render adds 0.2 each frame, so after 10 frames
		/// it is 2.0.
		/// </summary>
		private float floater = 0;
		
		// width and height of actual screen displayed
		public int width = 480;
		public int height = 272;
		
		// dimensions of the device viewport
		private int screen_width = -1;
		private int screen_height = -1;
		
		/// <summary>
		/// Indexes into sounds; loadSounds sizes that array at 19, so it covers these values 0
		/// through 18.
		/// </summary>
		public const int S_CLICK_1 = 0;
		public const int S_CLICK_2 = 1;
		public const int S_DRIVE_1 = 2;
		public const int S_DRIVE_2 = 3;
		public const int S_EXPLODE = 4;
		public const int S_MISSILE = 5;
		public const int S_POP_1 = 6;
		public const int S_POP_2 = 7;
		public const int S_TONE_A = 8;
		public const int S_TONE_B = 9;
		public const int S_TONE_C = 10;
		public const int S_TONE_D = 11;
		public const int S_TONE_GOOD = 12;
		public const int S_TONE_BAD = 13;
		public const int S_CARD_1 = 14;
		public const int S_CARD_2 = 15;
		public const int S_MSG = 16;
		public const int S_DRAMA = 17;
		public const int S_STP = 18;
		

		private int translate_x = 0; // for render offset
		private int translate_y = 0; // for render offset
		/// <summary>
		/// Edge length in screen pixels of a tile drawn by the tile-sized drawSprite overloads;
		/// drawSpriteSmall uses half of it, 16.
		/// </summary>
		public int tile_s = 32; // display size of tiles - VITA
		/// <summary>
		/// Atlas grid size saved by loadSprites; drawSprite(x, y, n) splits n by the column count,
		/// and every row flip uses the row count.
		/// </summary>
		private int tile_horiz_count = 0;
		private int tile_vert_count = 0;

		private static FrameBuffer frameBuffer;   // The off-screen frame buffer to render to
		private static Texture2D renderTexture; // The off-screen texture to draw
		
		private static TextureInfo tiles; // the texture atlas we use for all sprites
		private static TextureInfo tilesSmall; // the texture atlas at half size - stats bar
		
		private static TextureInfo renderTextureInfo; // off screen buffer info
				
		private ConsoleShader console_shader; // our proprietary shader

		public Scene scene; // our game "scene"

		/// <summary>
		/// Replaced by a new list in frameStart, flush and clear; render adds whichever list is
		/// current to the scene.
		/// </summary>
		private RawSpriteTileList spriteTileList; // our primary drawing batch
		private RawSpriteTileList spriteTileListSmall; // our stat bar drawing batch
		
		/// <summary>
		/// Created and started at each frame start and in each fade step; frameEnd reads it, so one
		/// of those must run first.
		/// </summary>
		private System.Diagnostics.Stopwatch sw;// used to regulate FPS
		
		private Bgm map; // map music
		private Bgm[] battle; // battle music
		private BgmPlayer musicPlayer;	// on/off switch
		
		public bool musicON = true;
		private float mvol = 2.0f; 
		
		public SoundPlayer[] sounds; // sounds array
		
		/// <summary>
		/// Shared by the two-way sound pickers below, each of which gives both sounds an even
		/// chance.
		/// </summary>
		private static Random r = new Random();
		
		/// <summary>
		/// The Director must be initialized before the viewport can be read and before the scene,
		/// shader and frame buffer are created. The off-screen texture takes width and height,
		/// already 480 and 272 from the field initializers, so the game renders at that size
		/// whatever the viewport is.
		/// </summary>
		public ConsoleCore ()
		{		
			Director.Initialize (500u, 400u, null);
			Director.Instance.GL.Context.SetClearColor (Colors.White);
			
			screen_width = Director.Instance.GL.Context.GetViewport().Width;
			screen_height = Director.Instance.GL.Context.GetViewport().Height;
			
			scene = new Scene ();
			scene.Camera.SetViewFromViewport ();
			Director.Instance.RunWithScene (scene, true);
			console_shader = new ConsoleShader ();
			
			// Create an offscreen frame buffer to render to
			frameBuffer = new FrameBuffer();
			// Create the texture we will draw to with the frame buffer
			renderTexture = new Texture2D(width, height, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
			// Assign the texture as the color render target of the frame buffer
			frameBuffer.SetColorTarget(renderTexture);
			// No depth target is attached; the batches are flat 2D sprites.
			frameBuffer.SetDepthTarget(null);
			
			setWindow (.5f, .5f, 1.0f);
		}
		
		
		/// <summary>
		/// Loads the same image twice: once cut into the given grid for full tiles, once into a
		/// grid twice as fine in each direction for drawSpriteSmall. Nearest filtering keeps pixel
		/// edges sharp. Must run before frameStart, flush or clear, which build batches on these
		/// textures.
		/// </summary>
		public void loadSprites(string file, int horizontal_count, int vertical_count){
			tile_horiz_count = horizontal_count;
			tile_vert_count = vertical_count;
			tiles = new TextureInfo (new Texture2D (file, false), new Vector2i (horizontal_count, vertical_count));
			tiles.Texture.SetFilter (TextureFilterMode.Nearest);
			
			tilesSmall = new TextureInfo (new Texture2D (file, false), new Vector2i (horizontal_count*2, vertical_count*2));
			tilesSmall.Texture.SetFilter (TextureFilterMode.Nearest);
		}
		
		public void resetTranslation(){
			translate_x = 0;
			translate_y = 0;
		}
		
		/// <summary>
		/// Sets the offset outright rather than adding to it; every drawSprite variant adds it to x
		/// and y.
		/// </summary>
		public void translate(int x, int y){
			translate_x = x;
			translate_y = y;
		}
		
		public int getTranslateX(){
			return translate_x;
		}
		
		public int getTranslateY(){
			return translate_y;
		}
		
		/// <summary>
		/// Game coordinates grow downward but GameEngine2D's grow upward, so the bottom edge
		/// becomes height-h-y: with h 32 and y 0 the quad spans 240 to 272, the top row of the
		/// 272-high screen. Atlas rows also count from the bottom, so tile row sy becomes
		/// tile_vert_count-1-sy.
		/// </summary>
		public void drawSprite(int x, int y, int w, int h, int sx, int sy, bool xflip, bool yflip){
			x+=translate_x;
			y+=translate_y;
			
			RawSpriteTile sprite = new RawSpriteTile(new TRS(new Bounds2(new Vector2(x,height-h-y),new Vector2(x+w,height-y))), 
				new Vector2i(sx,tile_vert_count-1-sy), xflip, yflip); // note: screen is 480x272, using Vector2 stretches sprite (uses ScreenMode not ScreenResolution: 8-30-13)
			spriteTileList.Sprites.Add(sprite);
		}
		
		public void drawSprite(int x, int y, int w, int h, int sx, int sy){
			drawSprite(x, y, w, h, sx, sy, false, false);
		}
		
		// x is pixel, y is pixel, n is number of tile to draw (left to right, top to bottom)
		public void drawSprite(int x, int y, int n){
			// With 16 columns, n 37 gives column 5 and row 2.
			int sx = n%tile_horiz_count;
			int sy = n/tile_horiz_count;
			drawSprite(x, y, sx, sy);
		}
		
		// x, y is pixel, sx, sy is tile (x is left to right, y is top to bottom)
		public void drawSprite(int x, int y, int sx, int sy){
			drawSprite(x, y, sx, sy, false, false);
		}
		
		/// <summary>
		/// Same conversion as the sized overload, but with a tile_s square; with 16 atlas rows, sy
		/// 0 selects atlas row 15, the top row of the image.
		/// </summary>
		public void drawSprite(int x, int y, int sx, int sy, bool xflip, bool yflip){
			x+=translate_x;
			y+=translate_y;
			
			RawSpriteTile sprite = new RawSpriteTile(new TRS(new Bounds2(new Vector2(x,height-tile_s-y),new Vector2(x+tile_s,height-y))), 
				new Vector2i(sx,tile_vert_count-1-sy), xflip, yflip); // note: screen is 480x272, using Vector2 stretches sprite (uses ScreenMode not ScreenResolution: 8-30-13)
			spriteTileList.Sprites.Add(sprite);
		}
		
		public void drawSpriteSmall(int x, int y, int sx, int sy){
			drawSpriteSmall(x, y, sx, sy, false, false);
		}
		
		/// <summary>
		/// Half-size tile from the finer atlas: the quad is tile_s/2 pixels square and the row flip
		/// uses the doubled row count, so with 16 full rows, small row 0 is atlas row 31. It is
		/// queued in its own batch.
		/// </summary>
		public void drawSpriteSmall(int x, int y, int sx, int sy, bool xflip, bool yflip){
			x+=translate_x;
			y+=translate_y;
			
			RawSpriteTile sprite = new RawSpriteTile(new TRS(new Bounds2(new Vector2(x,height-tile_s/2-y),new Vector2(x+tile_s/2,height-y))), 
				new Vector2i(sx,tile_vert_count*2-1-sy), xflip, yflip); // note: screen is 480x272, using Vector2 stretches sprite (uses ScreenMode not ScreenResolution: 8-30-13)
			spriteTileListSmall.Sprites.Add(sprite);
		}
		
		/// <summary>
		/// Stretches one atlas cell, column 0 in the fourth row from the top, over the whole
		/// 480x272 render area.
		/// </summary>
		private void drawFSSprite(){
			RawSpriteTile sprite = new RawSpriteTile(new TRS(new Bounds2(new Vector2(0,0),new Vector2(width,height))), 
				new Vector2i(0,tile_vert_count-4), false, false);
			spriteTileList.Sprites.Add(sprite);
		}
		
		/// <summary>
		/// Steps the window size uniform from 1 toward 0 by 0.06 per frame, about 17 frames. It
		/// renders each step itself without frameStart, so no new batches are opened. A new
		/// stopwatch before each render lets frameEnd pace each step at 40 ms.
		/// </summary>
		public void fadeToBlack(){
			float f = 1.0f;
			while(f>0){
				setWindow(0.5f, 0.5f, f);
				SystemEvents.CheckEvents ();
				sw = new System.Diagnostics.Stopwatch ();
				sw.Start ();
				render();
				frameEnd();
				f-=.06f;
			}
		}
		
		/// <summary>
		/// Same loop at half the step, about 34 frames, while shake rises as 1-f from 0 to nearly
		/// 1.
		/// </summary>
		public void crazyFadeToBlack(){
			float f = 1.0f;
			while(f>0){
				setWindow(0.5f, 0.5f, f);
				setShake (1-f);
				SystemEvents.CheckEvents ();
				sw = new System.Diagnostics.Stopwatch ();
				sw.Start ();
				render();
				frameEnd();
				f-=.03f;
			}
		}
		
		/// <summary>
		/// Clears any shake left by crazyFadeToBlack, then grows the window uniform from 0 by 0.05
		/// per frame, about 20 frames.
		/// </summary>
		public void fadeFromBlack(){
			setShake (0);
			float f = 0;
			while(f<1){
				setWindow(0.5f, 0.5f, f);
				SystemEvents.CheckEvents ();
				sw = new System.Diagnostics.Stopwatch ();
				sw.Start ();
				render();
				frameEnd();
				f+=.05f;
			}
		}


		public void frameEnd(){
			// The argument is milliseconds per frame: 40 ms is about 25 frames
			// per second.
			frameEnd(40);
		}
		
		/// <summary>
		/// Commits the current batches to the scene and opens new ones, so sprites queued
		/// afterwards land in separate nodes; render adds those too.
		/// </summary>
		public void flush(){
			scene.AddChild(spriteTileList);
			scene.AddChild(spriteTileListSmall);
			spriteTileList = new RawSpriteTileList(tiles);
			spriteTileListSmall = new RawSpriteTileList(tilesSmall);
		}
		
		/// <summary>
		/// Drops the sprites queued in the current batches without adding them to the scene.
		/// </summary>
		public void clear(){
			spriteTileList = new RawSpriteTileList(tiles);
			spriteTileListSmall = new RawSpriteTileList(tilesSmall);
		}

		/// <summary>
		/// Removes last frame's nodes, including the backdrop render added, then pumps system
		/// events, restarts the frame timer and opens empty batches.
		/// </summary>
		public void frameStart(){
			scene.RemoveAllChildren (true);
			
			SystemEvents.CheckEvents ();
			sw = new System.Diagnostics.Stopwatch ();
			sw.Start ();
			
			spriteTileList = new RawSpriteTileList(tiles);
			spriteTileListSmall = new RawSpriteTileList(tilesSmall);
		}
		
		/// <summary>
		/// frame_ms is the frame length in milliseconds. A frame that takes 10 ms of 40 sleeps 30 ms;
		/// frames that run over do not sleep.
		/// </summary>
		public void frameEnd(int frame_ms){
			sw.Stop ();
			long e = sw.ElapsedMilliseconds;
			
			// Elapsed time covers everything since the stopwatch started, including both render
			// passes.
			int waitTime = (int)(frame_ms-e);
			if(waitTime>0) System.Threading.Thread.Sleep ( waitTime );
		}
		
		/// <summary>
		/// Runs two passes. The first draws the queued batches into frameBuffer. The scene is then
		/// emptied and the binding returned to the screen, and a single backdrop carrying
		/// renderTexture through the console shader is drawn over the viewport. The Director
		/// updates and renders once per pass, and only the second pass is swapped to the display.
		/// </summary>
		public void render(){
			floater+=.2f;
            console_shader.SetFloater(floater);

			scene.AddChild(spriteTileList);
			scene.AddChild(spriteTileListSmall);

			Director.Instance.GL.Context.SetFrameBuffer(frameBuffer);

			Director.Instance.Update();
			Director.Instance.Render();
						
			// Reset the frame buffer binding to the normal display.
			scene.RemoveAllChildren(true);
			Director.Instance.GL.Context.SetFrameBuffer(Director.Instance.GL.Context.Screen);

			// A new TextureInfo wraps the same render texture each frame, with nearest filtering
			// so the upscaled pixels stay square.
			renderTextureInfo = new TextureInfo(renderTexture);
			renderTextureInfo.Texture.SetFilter (TextureFilterMode.Nearest);
			drawFrame(scene, renderTextureInfo, console_shader);

			Director.Instance.Update();
			Director.Instance.Render();

			Director.Instance.GL.Context.SwapBuffers();
			Director.Instance.PostSwap ();
		}
		
		/// <summary>
		/// The quad runs from 0 down to -screen_height and is then moved up by screen_height, which
		/// flips it vertically while it fills the viewport; the 480x272 texture is stretched to the
		/// full viewport size.
		/// </summary>
		private void drawFrame(Scene scene, TextureInfo tex, ConsoleShader sh){
			SpriteUV backdrop = new SpriteUV(){ TextureInfo = tex };
            backdrop.Quad = new TRS(new Bounds2(new Vector2(0, 0), new Vector2(screen_width, -screen_height)));
            backdrop.Position = new Vector2(0, screen_height);
            if(sh!=null) backdrop.Shader = sh;
            scene.AddChild(backdrop);
		}
		
		// decorative border
		private TextureInfo backPlate;
		/// <summary>
		/// Draws backPlate as a centred panel 1.2 times as wide as the viewport is tall: on a
		/// 960x544 viewport it is 652.8 wide and starts at x 153.6.
		/// </summary>
		private void background(){
			float ratio = 1.2f;
        	SpriteUV backdrop = new SpriteUV(backPlate);
            backdrop.Position = new Vector2((screen_width-screen_height*ratio) / 2, 0.0f);
			backdrop.Scale = new Vector2(screen_height*ratio, screen_height);

            scene.AddChild(backdrop);
		}
		
		private TextureInfo art;
		/// <summary>
		/// Scales the art so its width matches the viewport, keeping its aspect ratio and anchoring
		/// it at the bottom-left: 480x272 art on a 960-wide viewport gives ratio 2 and a 960x544
		/// sprite.
		/// </summary>
		private void artBackground(TextureInfo art){
			float ratio = (float)screen_width/art.Texture.Width;
        	SpriteUV backdrop = new SpriteUV(art);
            backdrop.Position = new Vector2(0.0f, 0.0f);
			backdrop.Scale = new Vector2(art.Texture.Width*ratio, art.Texture.Height*ratio);
            scene.AddChild(backdrop);
		}
		
		
		/// <summary>
		/// Sends 1-f to the shader, so setPixelate(0) restores the value 1 the shader starts with.
		/// </summary>
		public void setPixelate(float f){
			console_shader.SetPixelate(1-f);
		}
		
		public void setShake(float f){
			console_shader.SetShake(f);
		}
		
		public void setWindow(float fx, float fy, float fs){
            console_shader.SetWX(fx);
			console_shader.SetWY(fy);
			console_shader.SetWS(fs);
		}
		
		/// <summary>
		/// Re-centres the window and sets its size uniform to 200, far above the 0 to 1 range the
		/// fades use.
		/// </summary>
		public void setWindowOff(){
            console_shader.SetWX(.5f);
			console_shader.SetWY(.5f);
			console_shader.SetWS(200f);
		}
		
		// Music 
	
		public void loadMusic(){
			// Must run before playMapMusic or playBattleMusic; battle holds four tracks, so
			// playBattleMusic takes 0 to 3.
			map = new Bgm("/Application/Resources/music/tank-map.mp3");
			battle = new Bgm[4];
			battle[0] = new Bgm("/Application/Resources/music/tank-battle-1.mp3");
			battle[1] = new Bgm("/Application/Resources/music/tank-battle-2.mp3");
			battle[2] = new Bgm("/Application/Resources/music/tank-battle-3.mp3");
			battle[3] = new Bgm("/Application/Resources/music/tank-battle-4.mp3");
		}
		
		/// <summary>
		/// Stops and disposes the current player, so only one track plays at a time; it does
		/// nothing when no player exists.
		/// </summary>
		public void stopMusic(){
			if(musicPlayer!=null){
				if(musicPlayer.Status==BgmStatus.Playing) musicPlayer.Stop();
				musicPlayer.Dispose();
				musicPlayer = null;
			}
		}
		
		public void toggleMusic(){
			if(musicON) disableMusic(); else enableMusic();
		}
		
		public void enableMusic(){
			musicON = true;
			playMapMusic();
		}
		
		public void disableMusic(){
			musicON = false;
			stopMusic();
		}
		
		/// <summary>
		/// Starts the map track looping without checking musicON; only enableMusic sets that flag
		/// before playing.
		/// </summary>
		public void playMapMusic(){
			stopMusic();
			musicPlayer = map.CreatePlayer();
			musicPlayer.Loop = true;
			musicPlayer.Volume = mvol;
			musicPlayer.Play();
		}
		
		public void playBattleMusic(int i){
			stopMusic();
			musicPlayer = battle[i].CreatePlayer();
			musicPlayer.Loop = true;
			musicPlayer.Volume = mvol;
			musicPlayer.Play();
		}
		
		
		// Sound FX
		
		public void happy(){
			if(r.Next(2)==0) play(S_TONE_C); else play(S_TONE_D);
		}
		
		public void sad(){
			if(r.Next(2)==0) play(S_TONE_A); else play(S_TONE_B);
		}
		
		public void click(){
			if(r.Next(2)==0) play(S_CLICK_1); else play(S_CLICK_2);
		}
		
		public void pop(){
			if(r.Next(2)==0) play(S_POP_1); else play(S_POP_2);
		}
		
		public void drive(){
			if(r.Next(2)==0) {
				play(S_DRIVE_1);
			} else {
				play(S_DRIVE_2);
			}
		}

		public void card(){
			if(r.Next(2)==0) {
				play(S_CARD_1);
			} else {
				play(S_CARD_2);
			}
		}
		
		/// <summary>
		/// Both drive sounds are set to loop in loadSounds, so they keep playing until stopped
		/// here.
		/// </summary>
		public void stopDrive(){
			sounds[S_DRIVE_1].Stop();
			sounds[S_DRIVE_2].Stop();
		}
		
		// play(sound), just to shorten code slightly
		public void play(int soundID){
			sounds[soundID].Play();
		}
		
		/// <summary>
		/// Builds the path from the name, so "click1" loads
		/// /Application/Resources/sound/click1.wav; sounds must already be allocated by loadSounds.
		/// </summary>
		public void loadSound(int soundID, string name){
			sounds[soundID] = new Sound("/Application/Resources/sound/"+name+".wav").CreatePlayer();
			sounds[soundID].Volume = 0.8f;
		}
		
		/// <summary>
		/// Skips the call while the sound is playing, so a repeated trigger does not restart it.
		/// </summary>
		public void playOnce(int sound){
			if(sounds[sound].Status != SoundStatus.Playing){
				play(sound);
			}
		}
		
		public void loadSounds(){
			sounds = new SoundPlayer[19];
			loadSound(S_CLICK_1, "click1");
			loadSound(S_CLICK_2, "click2");
			loadSound(S_DRIVE_1, "drive");
			loadSound(S_DRIVE_2, "drive2");
			loadSound(S_EXPLODE, "explode");
			loadSound(S_MISSILE, "missile");
			loadSound(S_POP_1, "pop1");
			loadSound(S_POP_2, "pop2");
			loadSound(S_TONE_A, "tone_a");
			loadSound(S_TONE_B, "tone_b");
			loadSound(S_TONE_C, "tone_c");
			loadSound(S_TONE_D, "tone_d");
			loadSound(S_TONE_GOOD, "tone_good");
			loadSound(S_TONE_BAD, "tone_bad");
			loadSound(S_CARD_1, "card1");
			loadSound(S_CARD_2, "card2");
			loadSound(S_MSG, "message");
			loadSound(S_DRAMA, "drama");
			loadSound(S_STP, "stp");
			
			// Drive sounds loop and play at 0.3 instead of the 0.8 that loadSound gives them.
			sounds[S_DRIVE_1].Loop = true;
			sounds[S_DRIVE_2].Loop = true;
			
			sounds[S_DRIVE_1].Volume = .3f;
			sounds[S_DRIVE_2].Volume = .3f;
		}

        /// <summary>
        /// Sprite shader for GameEngine2D that adds six uniforms of its own to MVP, Color and
        /// UVTransform. Each setter writes to the slot bound to its name in the constructor, so the
        /// indices must stay in step. The constructor writes defaults, so every uniform has a value
        /// before the first draw; Dispose releases the program.
        /// </summary>
        public class ConsoleShader : SpriteRenderer.ISpriteShader, IDisposable
        {
            public ShaderProgram m_shader_program;
            public ConsoleShader()
            {
                m_shader_program = new ShaderProgram("/Application/Shaders/sprite.cgx");
                m_shader_program.SetUniformBinding(0, "MVP");
                m_shader_program.SetUniformBinding(1, "Color");
                m_shader_program.SetUniformBinding(2, "UVTransform");
                m_shader_program.SetUniformBinding(3, "Shake");
                m_shader_program.SetUniformBinding(4, "Pixelate");
                m_shader_program.SetUniformBinding(5, "Floater");
                m_shader_program.SetUniformBinding(6, "wx");
                m_shader_program.SetUniformBinding(7, "wy");
                m_shader_program.SetUniformBinding(8, "ws");
                m_shader_program.SetAttributeBinding(0, "vin_data"); // must match SpriteRenderer.cs

                Matrix4 initial_matrix = Matrix4.Identity;
                SetMVP(ref initial_matrix);
                SetColor(ref Colors.White);
                SetPixelate(1.0f);
                SetUVTransform(ref Math.UV_TransformFlipV);
                SetWX(0.5f);
                SetWY(0.5f);
                SetWS(0.5f);
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Common.DisposeAndNullify(ref m_shader_program);
                }
            }

            public ShaderProgram GetShaderProgram()
            {
                return m_shader_program;
            }

            public void SetMVP(ref Matrix4 value)
            {
                m_shader_program.SetUniformValue(0, ref value);
            }

            public void SetColor(ref Vector4 value)
            {
                m_shader_program.SetUniformValue(1, ref value);
            }

            public void SetUVTransform(ref Vector4 value)
            {
                m_shader_program.SetUniformValue(2, ref value);
            }

            public void SetShake(float value)
            {
                m_shader_program.SetUniformValue(3, value);
            }

            public void SetPixelate(float value)
            {
                m_shader_program.SetUniformValue(4, value);
            }

            public void SetFloater(float value)
            {
                m_shader_program.SetUniformValue(5, value);
            }

            public void SetWX(float value)
            {
                m_shader_program.SetUniformValue(6, value);
            }
            public void SetWY(float value)
            {
                m_shader_program.SetUniformValue(7, value);
            }
            public void SetWS(float value)
            {
                m_shader_program.SetUniformValue(8, value);
            }
        }
	}
}
