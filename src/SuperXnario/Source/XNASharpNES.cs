/*
 * Runs a touch-screen emulator game: the first Update loads a fixed cartridge asset through the
 * engine and switches to play mode. Each later Update then maps touches to joypad buttons,
 * advances a reset timer and calls RunCart three times. Draw uploads the engine's 256×240 pixel
 * buffer to a texture stretched over the back buffer, with pad overlays and cover-up images on
 * top. Two timers shared by Update and Draw, elapsedTimeReset and startTimer, together with
 * startPressed, decide when Start is accepted and which overlays show.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XNA___SuperXnario;
using Microsoft.Xna.Framework.Input.Touch; 
#endregion

/// <summary>
/// Declared outside the namespace, so code in any namespace can name it without a using directive.
/// </summary>
public enum MIRRORING
{
    HORIZONTAL,
    VERTICAL,
    FOUR_SCREEN,
    ONE_SCREEN
}

namespace XNASharpNES
{
    public class SharpNES : Microsoft.Xna.Framework.Game
    {
        NesEngine myEngine = new NesEngine();

        #region Members
        /// <summary>
        /// Only used to place cachedHUDRect2, whose top comes out at 224 - 258 = -34, so that
        /// overlay starts above the screen edge and ends at y = 234.
        /// </summary>
        const int offset = 224;


        // Screen trasnformations
        GraphicsDeviceManager graphics;
        Rectangle screenRectangle;

        SpriteBatch spriteBatch;

        Color black = Color.Black;
        Color white = Color.White;

        string[] roms;

        int selectedRom;

        bool running = false;

        Rectangle cachedHUDRect = new Rectangle(100, 340, 700, 150);
        Rectangle cachedHUDRect2 = new Rectangle(0, (offset - 258), 800, 268);
        Rectangle cachedHUDRect3 = new Rectangle(10, 75, 700, 150);

        /// <summary>
        /// Seconds spent in the game before Start is touched; past 5.6 it enables the Start zone
        /// and the second pad overlay, and past 10.5 it restarts the cartridge.
        /// </summary>
        float elapsedTimeReset = 0;
        /// <summary>
        /// Seconds since Start was touched; the cover-up images stay drawn until it reaches 3.5.
        /// </summary>
        float startTimer = 0;
        bool startPressed = false;

        Texture2D coverUp;
        Vector2 coverUpPosition;

        Texture2D coverUp2;
        Vector2 coverUp2Position;

        Texture2D HUD;
        Texture2D HUD2;
        Texture2D HUD3;

        SpriteFont sf;
        FrameRateCounter fps;

        Texture2D screenTexture;

        bool cartLoaded = false;
        #endregion
        
        public SharpNES()
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.IsFullScreen = true;
            Window.BeginScreenDeviceChange(true);

            Content.RootDirectory = "Content";
            // With a variable time step, Update runs once per frame, so the timers add the real
            // ElapsedGameTime rather than a fixed tick.
            this.IsFixedTimeStep = false;

           

            List<string> files = new List<string>();
            int i = 0;
            // Removes non-.nes entries in place and only advances i when an entry is kept, because
            // RemoveAt shifts the next entry into slot i.
            while (i < files.Count)
            {
                if (!files[i].EndsWith(".nes"))
                {
                    files.RemoveAt(i);
                }
                else
                {
                    i++;
                }

            }
            roms = files.ToArray();
            Array.Sort(roms);

            string rom = LoadRomName();
            selectedRom = Array.IndexOf(roms, rom);
            
            // IndexOf returns -1 when the saved name is not in the list; falling back to 0 keeps
            // selectedRom a usable index.
            if (selectedRom < 0)
            {
                selectedRom = 0;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);

            HUD = Content.Load<Texture2D>("padAlpha");
            HUD2 = Content.Load<Texture2D>("padAlpha2");
            HUD3 = Content.Load<Texture2D>("padAlpha3");

            coverUp = Content.Load<Texture2D>("coverup");
            coverUpPosition = new Vector2(0, 40);
                   
            coverUp2 = Content.Load<Texture2D>("coverup2");
            coverUp2Position = new Vector2(0, 375);

            screenRectangle = new Rectangle(0, 0, this.graphics.PreferredBackBufferWidth, this.graphics.PreferredBackBufferHeight);

            // Its 256×240 size and 16-bit Bgr565 format must match the engine's offscreenBuffer of
            // shorts, which DrawGame copies into it each frame.
            screenTexture = new Texture2D(this.graphics.GraphicsDevice, 256, 240, false, SurfaceFormat.Bgr565);

            LoadFonts();
        }


        #region Fonts
        private void LoadFonts()
        {
            sf = Content.Load<SpriteFont>("Arial");
            fps = new FrameRateCounter(this, Content);
            fps.Initialize();
        }
        #endregion

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            if (running)
            {
                UpdateGame(gameTime);
            }
            else
            {
                UpdateMenu();

            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(black);

            if (running)
            {
                DrawGame();
            }
            base.Draw(gameTime);
        }








        /// <summary>
        /// Each touch zone is a box in screen pixels with exclusive bounds. Zones overlap: a touch
        /// at (100, 120) is inside both Left and Up, so it presses both directions.
        /// </summary>
        private bool ispadLeft(Vector2 v)
        {
            return v.X > 0f && v.X < 137f && v.Y > 106f && v.Y < 201f;
        }
        private bool ispadDown(Vector2 v)
        {
            return v.X > 85f && v.X < 215f && v.Y > 166f && v.Y < 276f;
        }
        private bool ispadRight(Vector2 v)
        {
            return v.X > 169f &&  v.X < 350f && v.Y > 106f &&  v.Y < 201f;
        }
        private bool ispadUp(Vector2 v)
        {
            return v.X > 85f && v.X < 215f && v.Y > 36f && v.Y < 136f;
        }
        private bool ispadStart(Vector2 v)
        {
            return v.X > 260f && v.X < 383f && v.Y > 0f && v.Y < 90f;
        }
        private bool ispadSelect(Vector2 v) { 
            return v.X > 400f && v.X < 540f && v.Y > 0f && v.Y < 90f;
        }
        private bool ispadB(Vector2 v)
        {
            return v.X > 470f && v.X < 625f && v.Y > 326f && v.Y < 526f;
        }
        private bool ispadA(Vector2 v)
        {
            return v.X > 660f && v.X < 810f && v.Y > 326f && v.Y < 526f;
        }

        /// <summary>
        /// Every frame starts from a cleared joypad1_state and ORs in the buttons of all current
        /// touches, so a button stays held only while a finger remains in its zone.
        /// </summary>
        private void UpdateTouchInputs()
        {
            TouchCollection touches = TouchPanel.GetState();

            //Clear joypad state
            this.myEngine.myJoypad.joypad1_state = 0;

            //Check touchs

            int counttouches = touches.Count;
            for(int i=0;i< counttouches;i++)
            { 
                var entry = touches[i];
                var pos = entry.Position;

                // Start is ignored until elapsedTimeReset passes 5.6 s, the same moment DrawGame
                // begins showing HUD2.
                if (ispadStart(pos) && elapsedTimeReset > 5.6f)
                {
                    startPressed = true;
                    this.myEngine.myJoypad.BUTTON_START = true;
                }

                if (ispadSelect(pos))
                {
                    this.myEngine.myJoypad.BUTTON_SELECT = true;
                }


                if (ispadA(pos))
                {
                    this.myEngine.myJoypad.BUTTON_A = true;
                }

                if (ispadB(pos))
                {
                    this.myEngine.myJoypad.BUTTON_B = true;
                }

                if (ispadDown(pos))
                {
                    this.myEngine.myJoypad.BUTTON_DOWN = true;
                }

                if (ispadUp(pos))
                {
                    this.myEngine.myJoypad.BUTTON_UP = true;
                }

                if (ispadLeft(pos))
                {
                    this.myEngine.myJoypad.BUTTON_LEFT = true;
                }

                if (ispadRight(pos))
                {
                    this.myEngine.myJoypad.BUTTON_RIGHT = true;
                }


            }
        }

        private void UpdateGame(GameTime gameTime)
        {
            UpdateTouchInputs();

            // Before Start: after 10.5 s without a Start touch the cartridge restarts and both
            // timers reset. For example, a touch at 6 s is accepted, but with no touch the loop
            // restarts at 10.5 s. Back exits the game in this state.
            if (startPressed == false)
            {
                elapsedTimeReset += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (elapsedTimeReset > 10.5f)
                {
                    myEngine.StartCart();
                    startPressed = false;
                    elapsedTimeReset = 0;
                    startTimer = 0;
                }
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                {
                    Exit();
                }
            }

            else
            {
                // Once Start is touched, elapsedTimeReset stops growing, so it stays above 5.6 and
                // Start and HUD2 remain active. Back now restarts the cartridge instead of
                // exiting, and the return skips this frame's emulation.
                startTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                {
                    myEngine.StartCart();
                    startPressed = false;
                    elapsedTimeReset = 0;
                    startTimer = 0;
                    return;
                }
            }

            //Skip
            myEngine.my6502.skip = true;
            // Each Update calls RunCart three times. The first two calls run with my6502.skip set
            // and the third with it cleared.
            myEngine.RunCart();

            myEngine.RunCart();
            myEngine.my6502.skip = false;


            myEngine.RunCart();


            fps.Update(gameTime);
        }

        private void DrawGame()
        {
            // This replaces the whole texture from the buffer, which must therefore hold 256 × 240
            // = 61,440 values.
            this.screenTexture.SetData<short>(this.myEngine.myPPU.offscreenBuffer);
           
            //spritebatch
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(screenTexture, screenRectangle, Color.White);
            
            // The two pad overlays appear only after Start is touched. HUD2 depends only on the
            // timer, so it also shows during the last seconds before a restart.
            if (startPressed)
            {
                spriteBatch.Draw(HUD, cachedHUDRect, null, white);
                spriteBatch.Draw(HUD3, cachedHUDRect3, null, white);
            }
            if (elapsedTimeReset > 5.6f)
            {
                spriteBatch.Draw(HUD2, cachedHUDRect2, null, white);
            }
           
            spriteBatch.End();

            // This second batch draws after the first, so the cover-up images sit on top of the
            // game screen. They stay up for the whole wait before Start and for the first 3.5 s
            // after it.
            if (startPressed == false || (startPressed == true &&  startTimer < 3.5))
            { 
            spriteBatch.Begin();
            
            spriteBatch.Draw(coverUp, coverUpPosition, Color.White);
            spriteBatch.Draw(coverUp2, coverUp2Position, Color.White);
        
            spriteBatch.End();
            }
        
        }

        private void UpdateMenu()
        {
            // Runs only on the first Update. LoadCart sets running, so later frames go to
            // UpdateGame and this method is not reached again.
            if (cartLoaded == false)
            {
                LoadCart("Super Contra 7 (Unl) [t1].nes");
                cartLoaded = true;
            }

        }                                                                                                           
        private string LoadRomName()
        {
            return string.Empty;
        }

        private void LoadCart(string filename)
        {
            // Loads the cartridge as a raw byte-array content asset with a fixed name and wraps it
            // in a stream for the engine. LoadCart, LoadRam and StartCart follow in that order
            // before play mode is set.
            byte[] Bytes = Content.Load<byte[]>("Super Contra 7 (Unl) [t1]");
            MemoryStream s = new MemoryStream(Bytes);
            myEngine.LoadCart(s);
            myEngine.LoadRam();
            myEngine.StartCart();
            running = true;
        }

        #region Misc
        private void Quit()
        {
            this.Exit();
        }
        #endregion


    }
}
