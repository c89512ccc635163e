/*
 * Runs a tile-based platformer's main loop, with a string-valued gamestate moving between title,
 * playing, pause and win; each Update branches on that state, then advances the fade transition.
 * ChangeLevel builds a Level subclass, resets the player and camera, and revives enemies from a
 * fixed pool of ten for collision cells holding 31. A level switch is driven by the fade fields:
 * once fadeOut is true, UpdateTransition raises fadeAlpha to opaque, loads the level named by
 * fadeNewLevel at fadeNewPosition, then lowers the alpha again. Draw paints back to front in call
 * order under the camera matrix: parallax backdrops, background tiles, signs, player, enemies,
 * foreground tiles with pulsing orbs, then the HUD, the dialogue box, state overlays and the fade
 * overlay. The previous frame's keyboard and gamepad states are kept, so presses register only on
 * the frame they begin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace GALVEVEL
{
    /// <summary>
    /// Most state here is public fields, and the constructor and LoadContent pass this to Camera2D,
    /// Player and Enemy, so those objects hold a direct reference to the whole game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// XACT objects: the engine is updated every frame in Update, and the wave bank supplies
        /// the audio data behind the sound bank's cues.
        /// </summary>
        AudioEngine engine;
        public SoundBank soundBank;
        WaveBank waveBank;
        /// <summary>
        /// Fetched from soundBank in Initialize and again when the win screen returns to the title,
        /// because the win transition stops this cue.
        /// </summary>
        public Cue CurrentMusic;

        /// <summary>
        /// Static so it can be reached without a Game1 reference; it is created in Initialize,
        /// before LoadContent runs, which ChangeLevel relies on when it snaps the camera.
        /// </summary>
        public static Camera2D Camera;
        public Player player;
        public SpriteFont font;
        public SpriteFont font2;
        /// <summary>
        /// Loaded in LoadContent; square is stretched as a solid fill for overlays and the dialogue
        /// box, and tileset supplies both tile layers.
        /// </summary>
        public Texture2D square, collision, win, tileset, logo, f1, f2, f3, orb, sign;
        
        /// <summary>
        /// gps is read at the start of each Update and copied into pgps at its end, so gps Pressed
        /// with pgps Released means the button went down this frame.
        /// </summary>
        private GamePadState gps, pgps;
        /// <summary>
        /// Same current/previous pairing for the keyboard, used for the PAUSE, Q and JUMP edge
        /// tests.
        /// </summary>
        public KeyboardState kbs, pkbs;
        /// <summary>
        /// Replaced by a new instance on each ChangeLevel; its Grid_BG, Grid_FG and Grid_Collision
        /// arrays drive drawing and enemy placement.
        /// </summary>
        public Level CurrentLevel;
        /// <summary>
        /// Level that UpdateTransition loads when the fade-out reaches opaque: 1 to 6 select Level1
        /// to Level6, 7 switches to the win screen, and any other value loads nothing.
        /// </summary>
        public int fadeNewLevel;
        /// <summary>
        /// Fixed pool of ten; ChangeLevel marks every entry dead and revives one per spawn cell,
        /// and Update and Draw skip dead entries.
        /// </summary>
        public Enemy[] enemies;

        //values
        public static int TileSize = 64;
        /// <summary>
        /// Used for the gamepad read and for stopping vibration; the Back-button exit check reads
        /// PlayerIndex.One instead.
        /// </summary>
        public static PlayerIndex ControllingPlayer = PlayerIndex.One;
        /// <summary>
        /// Shared generator; ChangeLevel draws each enemy's type from it.
        /// </summary>
        public static Random RandomNumber = new Random();

        /// <summary>
        /// Frame counter shared by three states: it starts at -100, music starts when it reaches 0,
        /// the title gives way to playing once it passes 400, and playing then counts it back down
        /// to 0 while the logo fades.
        /// </summary>
        public int titleCounter = -100;
        public int titleVelocity = 1;
        /// <summary>
        /// fpsTimer and fpsFrames gather milliseconds and frames since the last sample, and fps
        /// keeps the last per-second count.
        /// </summary>
        private float fpsTimer = 0f;
        private int fpsFrames = 0, fps = 0;

        //fade transition
        public bool fadeOut = true;
        /// <summary>
        /// Alpha of the full-screen black overlay; it starts opaque with fadeOut true, so the first
        /// Update goes straight to the load branch of UpdateTransition and then fades the scene in.
        /// </summary>
        public byte fadeAlpha = 255;
        /// <summary>
        /// Start position handed to the level that the transition loads.
        /// </summary>
        public Vector2 fadeNewPosition = new Vector2(256, 256);
        // Dialogue
        public List<DialogueLine> DLines = new List<DialogueLine>();
        /// <summary>
        /// Update keeps this between 0 and the length of DLines[0].line, which is what keeps Draw's
        /// Substring call in range.
        /// </summary>
        private int printLineLength = 0; // # of letters being printed out 
        /// <summary>
        /// Milliseconds gathered since the last character was revealed.
        /// </summary>
        private float typingTimer = 0f;  // typing speed
        /// <summary>
        /// Runs from 0 to 255 in steps of 15; Draw uses it both as the box alpha and to slide the
        /// box into place.
        /// </summary>
        private int convoFade = 0;      // text box opacity
        /// <summary>
        /// Compared by string value in Update and Draw; "pause" is a fourth value besides the three
        /// listed.
        /// </summary>
        public string gamestate = "playing";    // title, playing, win
        /// <summary>
        /// Set by the constructor and returned by GetInstance.
        /// </summary>
        private static Game1 instance;

        /// <summary>
        /// Only read here, where it shows the read prompt above the player.
        /// </summary>
        public bool canPressA = false;

        /// <summary>
        /// Climbs by 2 per playing frame from 0 to 200, then wraps; Draw turns it into a rising and
        /// falling orb alpha.
        /// </summary>
        private int orbTimer = 0;

        //controls
        public Keys JUMP = Keys.Z,
            LEFT = Keys.Left,
            RIGHT = Keys.Right,
            UP = Keys.Up,
            DOWN = Keys.Down,
            DASH = Keys.X,
            ATTACK = Keys.C,
            PAUSE = Keys.P;

        /// <summary>
        /// Requests a 1280x720 full-screen back buffer; the 640 and 360 offsets and 1280x720
        /// overlays in Draw assume this size.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.IsFullScreen = true;
            instance = this;
        }

        protected override void Initialize()
        {
            // Camera2D is sized from the requested buffer and gets this game instance.
            Camera = new Camera2D(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight, this);

            // The three XACT files are loaded in order: global settings first, then the sound bank
            // and wave bank that depend on the engine.
            engine = new AudioEngine(@"Content\Audio\MusicAndSfx.xgs");
            soundBank = new SoundBank(engine, @"Content\Audio\Sound Bank.xsb");
            waveBank = new WaveBank(engine, @"Content\Audio\Wave Bank.xwb");
            engine.Update();
            // The cue is fetched but not played; the title sequence starts it when titleCounter
            // reaches 0.
            CurrentMusic = soundBank.GetCue("levelMusic");

            // In XNA, base.Initialize calls LoadContent, so Camera and the audio objects exist
            // before the first level is built.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("font");
            font2 = Content.Load<SpriteFont>("font2");
            // Player must exist before the ChangeLevel call below, which writes its position and
            // velocity.
            player = new Player(this);

            square = Content.Load<Texture2D>("Sprites/square");
            collision = Content.Load<Texture2D>("Sprites/collision");
            win = Content.Load<Texture2D>("Sprites/win");
            sign = Content.Load<Texture2D>("Sprites/sign");
            tileset = Content.Load<Texture2D>("Sprites/tileset");
            logo = Content.Load<Texture2D>("Sprites/logonew");
            orb = Content.Load<Texture2D>("Sprites/orb");
            f1 = Content.Load<Texture2D>("Sprites/forest1");
            f2 = Content.Load<Texture2D>("Sprites/forest2");
            f3 = Content.Load<Texture2D>("Sprites/forest3");
            

            // The pool must be filled before ChangeLevel, which writes alive on all ten entries.
            enemies = new Enemy[10];
            for(int i = 0; i < 10; i++)
            {
                enemies[i] = new Enemy(this);
                enemies[i].alive = false;
            }

            //default data from level one
            fadeNewLevel = 1;
            // Level1 is loaded directly here, and the opening transition loads it again at
            // fadeNewPosition; both use (384, 2176), so the player starts at the same spot either
            // way.
            fadeNewPosition = new Vector2(384, 2176);
            this.ChangeLevel<Level1>(new Vector2(384, 2176));
            // Set after the level is built, so the title overlay is drawn over a level that
            // already exists.
            gamestate = "title";
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Order matters here: the state logic compares kbs with pkbs before pkbs is overwritten at
        /// the end, and the transition runs in every state, including title and pause.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Keeps XACT cues advancing; the engine is updated every frame, whatever the state.
            engine.Update();

            // Escape or Back quits from any state, before any state logic runs.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            // ElapsedGameTime.Milliseconds is a whole number, so at 16 ms frames about 63 frames
            // pass before the sum exceeds 1000 and fps is sampled.
            fpsTimer += gameTime.ElapsedGameTime.Milliseconds;
            fpsFrames++;

            if (fpsTimer > 1000)
            {
                fps = fpsFrames;
                fpsFrames = 0;
                fpsTimer = 0;
            }

            // set in the past so that we can check for just-pressed button state.
            gps = GamePad.GetState(ControllingPlayer);
            // Read once per frame here and shared by every state branch below.
            kbs = Keyboard.GetState();

            //>title
            if (gamestate == "title")
            {
                // In the title state, the counter climbs from -100 by one per frame.
                titleCounter++;
                // The equality fires exactly once, 100 frames after the counter left -100.
                if (titleCounter == 0)
                    CurrentMusic.Play();
                // Once the counter passes 400 it stands at 401, so the title lasts 501 frames, and
                // the playing branch then counts down from 401.
                if (titleCounter > 400)
                    gamestate = "playing";
            }
                //>win
            else if (gamestate == "win")
            {
                // UpdateTransition sets the counter to 0 on entering win, so the win image stays
                // for about 201 frames.
                titleCounter++;
                if (titleCounter > 200)
                {
                    //go back to title
                    fadeNewLevel = 1;
                    // Loaded directly rather than through the fade, because fadeOut is false at
                    // this point.
                    fadeNewPosition = new Vector2(384, 2176);
                    this.ChangeLevel<Level1>(new Vector2(384, 2176));
                    gamestate = "title";
                    CurrentMusic = soundBank.GetCue("levelMusic");   // a new cue: the win screen stopped the last one
                    // Back to -100, so the title replays its 100-frame wait before the new cue
                    // plays.
                    titleCounter = -100;
                    titleVelocity = 1;
                }
            }
            //pause
            else if (gamestate == "pause")
            {
                // PAUSE toggles back to playing only on a fresh press, so holding the key does not
                // flip the state every frame.
                if (kbs.IsKeyDown(PAUSE) && pkbs.IsKeyUp(PAUSE)){    
                    gamestate = "playing";
                }
                // Q exits only while paused.
                if (kbs.IsKeyDown(Keys.Q) && pkbs.IsKeyUp(Keys.Q)){    
                    this.Exit(); 
                }
            }
            //playing
            else if(gamestate == "playing"){
                // The press that enters pause cannot also leave it, because pkbs is only updated
                // at the end of this Update.
                if (kbs.IsKeyDown(PAUSE) && pkbs.IsKeyUp(PAUSE)){    
                    gamestate = "pause";
                }
                //orb timer
                orbTimer += 2;
                // Wraps once it passes 200, so the values run 0, 2, ..., 200, then 0 again.
                if (orbTimer > 200)
                    orbTimer = 0;

                // Enemies update before the player and the camera each frame.
                foreach (Enemy e in enemies)
                    if (e.alive)
                        e.CustomUpdate(gameTime);

                // Counts down what is left of the title counter, so the logo and black overlay
                // fade out during the first frames of play.
                if (titleCounter > 0)
                    titleCounter--;

                // player
                if (!fadeOut && DLines.Count <= 0)
                    player.CustomUpdate(gameTime, gps, pgps);

                // 2d camera
                Camera.customUpdate(player.position + new Vector2(player.WIDTH / 2, player.HEIGHT / 2));

                //// Dialogue (D-Lines) ////
                // if there is a conversion (i.e., there are any lines left to display)
                if (DLines.Count > 0)
                {
                    // draw camera on the player
                    Camera.Override(new Vector2(player.position.X, player.position.Y + 150), 1f);
                    
                    // Conversation background
                    if (convoFade < 255)
                        convoFade += 15;
                    else
                    {
                        // animate the line appearing
                        typingTimer += gameTime.ElapsedGameTime.Milliseconds;
                        // One character is revealed on each frame in which more than 25 ms have
                        // gathered; at 16 ms frames that is one character every two frames, so a
                        // 40-character line takes about 80 frames.
                        if (typingTimer > 25 && printLineLength < DLines[0].line.Length)
                        {
                            // Cannot pass the line length because of the bound in the condition
                            // above.
                            printLineLength++;
                            typingTimer = 0f;
                        }

                        // handle input
                        if (((gps.Buttons.A == ButtonState.Pressed) && (pgps.Buttons.A == ButtonState.Released)) ||
                          ((kbs.IsKeyDown(JUMP)) && (pkbs.IsKeyUp(JUMP))))
                        {
                            // if letters are still being printed out, stop and show full line
                            if (printLineLength < DLines[0].line.Length)
                                printLineLength = DLines[0].line.Length;
                            else
                            {
                                // move to the next line
                                DLines.RemoveAt(0);
                                // Typing restarts at 0 for the new DLines[0]; convoFade stays at
                                // 255 between lines, so the next line starts typing at once, and
                                // an empty list sends Update to the fade-out branch below.
                                printLineLength = 0;
                            }
                        }
                    }
                }
                // fade dialogue out when conversation finished
                else
                {
                    // 255 is a multiple of 15, so convoFade lands exactly on 0 here and on 255
                    // when rising, each taking 17 frames.
                    if (convoFade > 0)
                        convoFade -= 15;
                }
            }

            // update screen transition
            UpdateTransition(gameTime);

            //ending update
            pkbs = kbs;
            // Saved last, so the next frame's edge tests compare against this frame's input.
            pgps = gps;
            
            base.Update(gameTime);
            
        }

        /// <summary>
        /// Immediate sort mode draws in call order with the camera matrix applied, so positions are
        /// world pixels and later draws cover earlier ones; screen-fixed items are placed relative
        /// to Camera.FinalPosition, which the overlays at FinalPosition minus (640, 360) treat as
        /// the centre of the view.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // clear the screen/viewarea
            GraphicsDevice.Clear(Color.Blue);

            //=====-Begin Drawing-=====\\
            spriteBatch.Begin(
                SpriteSortMode.Immediate, // sprite draw ordering
                BlendState.NonPremultiplied, // blending state of pixel shader
                SamplerState.PointClamp,    // sampler state of texture pixel shader
                DepthStencilState.None,   // depth and stencil buffers state
                RasterizerState.CullCounterClockwise, // culling and fill mode
                null, // effect : ordinary 3d effctes like fog/lighting
                Game1.Camera.getTransformation() //matrix with the Camera2D transformation
                );

            // calculations for drawing the bg, which goes from deep behind to close behind the fg tiles (but doesn't necessarily contain
            // hazard tiles, and would end up being weirdly positioned if it did)
            
            // Backmost drawn (distance from camera): bg-3: branches (at bottom of map only)
            float xratio = (Camera.FinalPosition.X - 640f) / ((CurrentLevel.Grid_Collision.GetLength(1) * TileSize) - 640);
            // xratio runs 0 to 1 across the level, and the layer sits 500*xratio px left of the
            // view's left edge; for a 50-column level (3200 px, divisor 2560) with the camera at
            // X=1920, xratio is 0.5 and xOffset is 1280 - 250 = 1030.
            int xOffset = (int)(Camera.FinalPosition.X - 640f - 500 * xratio);
            
            // don't wanna show the background artifacts at the left edge.
            if (xOffset < (Camera.FinalPosition.X - 940f))
                xOffset = (int)Camera.FinalPosition.X - 940;

            // Same scheme vertically, using 310 in place of 640; for 40 rows (2560 px, divisor
            // 2250) with the camera at Y=1435, yratio is 0.5 and yOffset is 1125 - 250 = 875.
            float yratio = (Camera.FinalPosition.Y - 310f) / (CurrentLevel.Grid_Collision.GetLength(0) * TileSize - 310);
            int yOffset = (int)(Camera.FinalPosition.Y - 310f - 500 * yratio);

            // Caps the layer at 300 px above the camera's Y; in the example above, 875 is below
            // the cap of 1135, so nothing changes.
            if (yOffset > Camera.FinalPosition.Y - 300f)
                yOffset = (int)Camera.FinalPosition.Y - 300;

            // The farthest layer is drawn first, 40 px above its computed offset.
            spriteBatch.Draw(f3,
                new Vector2(xOffset, yOffset - 40),
                Color.White);
            
            // Bg-2: solid deep forest primary color
            xratio = (Camera.FinalPosition.X - 640f) / ((CurrentLevel.Grid_Collision.GetLength(1) * TileSize) - 640);
            // This layer drifts 1500*xratio px instead of 500, so it moves faster than f3; at
            // xratio 0.5 that is 750 px against 250.
            xOffset = (int)(Camera.FinalPosition.X - 640f - 1500 * xratio);

            yratio = (Camera.FinalPosition.Y - 310f) / (CurrentLevel.Grid_Collision.GetLength(0) * TileSize - 310);
            // The vertical drift here is 700*yratio; the copies below are drawn 50 px lower than
            // this.
            yOffset = (int)(Camera.FinalPosition.Y - 310f - 700*yratio);
            //always drawn at least twice so that the entire screen is covered,
            //but also because of parallax scroll it needs to be drawn three times
            //to cover screen on scrolls
            if (xOffset > (Camera.FinalPosition.X - 640f - 800)
                && xOffset < (Camera.FinalPosition.X + 640f))
                spriteBatch.Draw(f2,
                    new Vector2(xOffset, yOffset + 50),
                    Color.White);
            // Copies are spaced 800 px apart, and each is drawn only when its left edge lies
            // between 800 px left of the view's left edge and the view's right edge.
            if (xOffset+800 > (Camera.FinalPosition.X - 640f - 800)
                && xOffset+800 < (Camera.FinalPosition.X + 640f))
                spriteBatch.Draw(f2,
                    new Vector2(xOffset + 800, yOffset + 50),
                    Color.White);
            if (xOffset+1600 > (Camera.FinalPosition.X - 640f - 800)
                && xOffset+1600 < (Camera.FinalPosition.X + 640f))
                spriteBatch.Draw(f2,
                    new Vector2(xOffset + 1600, yOffset + 50),
                    Color.White);
            if (xOffset+2400 > (Camera.FinalPosition.X - 640f - 800)
                && xOffset+2400 < (Camera.FinalPosition.X + 640f))
                spriteBatch.Draw(f2,
                    new Vector2(xOffset + 2400, yOffset + 50),
                    Color.White);
            
            // Grid_BG's dimensions also bound the Grid_FG and Grid_Collision loops below, so all
            // three grids must be the same size.
            int iRows = CurrentLevel.Grid_BG.GetLength(0);
            int iCols = CurrentLevel.Grid_BG.GetLength(1);

            //frame trick
            int left = Camera.ViewArea.Left / TileSize;
            // Dividing view pixels by TileSize gives tile indices, and right and bottom are
            // exclusive in the loops; a view from x=130 to 1410 gives columns 2 through 21.
            int right = Camera.ViewArea.Right / TileSize;
            int top = Camera.ViewArea.Top / TileSize;
            int bottom = Camera.ViewArea.Bottom / TileSize;

            // Clamps the indices to the grid, so a view hanging past a level edge does not index
            // out of range.
            if (left < 0) left = 0;
            if (right > iCols) right = iCols;
            if (top < 0) top = 0;
            if (bottom > iRows) bottom = iRows;
            
            //bg tile layer
            for (int ix = top; ix < bottom; ix++)
            {
                // ix walks rows and jx walks columns, so a tile's world position is (jx*TileSize,
                // ix*TileSize).
                for (int jx = left; jx < right; jx++)
                {
                    // Codes 11 to 160 map onto the tileset: each run of ten picks a sheet row, and
                    // the offset within the run picks the column, with every 64 px tile in a 66 px
                    // cell with a 1 px border. Code 23 gives source x (23-21)*66+1 = 133 on row 2
                    // at y 133, while code 20 is the last column of row 1. Codes of 10 or less, or
                    // 161 and up, draw nothing.
                    if (CurrentLevel.Grid_BG[ix, jx] > 10 && CurrentLevel.Grid_BG[ix, jx] < 21)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 11) * (TileSize + 2) + 1,
                            1 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 20 && CurrentLevel.Grid_BG[ix, jx] < 31)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 21) * (TileSize + 2) + 1,
                            2 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 30 && CurrentLevel.Grid_BG[ix, jx] < 41)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 31) * (TileSize + 2) + 1,
                            3 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 40 && CurrentLevel.Grid_BG[ix, jx] < 51)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 41) * (TileSize + 2) + 1,
                            4 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 50 && CurrentLevel.Grid_BG[ix, jx] < 61)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 51) * (TileSize + 2) + 1,
                            5 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 60 && CurrentLevel.Grid_BG[ix, jx] < 71)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 61) * (TileSize + 2) + 1,
                            6 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 70 && CurrentLevel.Grid_BG[ix, jx] < 81)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 71) * (TileSize + 2) + 1,
                            7 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 80 && CurrentLevel.Grid_BG[ix, jx] < 91)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 81) * (TileSize + 2) + 1,
                            8 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 90 && CurrentLevel.Grid_BG[ix, jx] < 101)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 91) * (TileSize + 2) + 1,
                            9 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 100 && CurrentLevel.Grid_BG[ix, jx] < 111)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 101) * (TileSize + 2) + 1,
                            10 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 110 && CurrentLevel.Grid_BG[ix, jx] < 121)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 111) * (TileSize + 2) + 1,
                            11 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 120 && CurrentLevel.Grid_BG[ix, jx] < 131)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 121) * (TileSize + 2) + 1,
                            12 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 130 && CurrentLevel.Grid_BG[ix, jx] < 141)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 131) * (TileSize + 2) + 1,
                            13 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 140 && CurrentLevel.Grid_BG[ix, jx] < 151)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 141) * (TileSize + 2) + 1,
                            14 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_BG[ix, jx] > 150 && CurrentLevel.Grid_BG[ix, jx] < 161)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_BG[ix, jx] - 151) * (TileSize + 2) + 1,
                            15 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                }
            }

            // Signs are drawn 17 px above their stored position, between the background tiles and
            // the player.
            foreach (Sign s in CurrentLevel.Signs)
                spriteBatch.Draw(sign,
                    s.position - new Vector2(0, 17),
                    Color.White);
            //the player
            player.CustomDraw(spriteBatch);

            //enemy
            foreach (Enemy e in enemies)
                if (e.alive)
                    e.CustomDraw(spriteBatch);

            //fg tile layer
            // only needs hazard tiles currently, but I implenented all of them to be safe
            for (int ix = top; ix < bottom; ix++)
            {
                // The foreground layer is drawn after the player and enemies, so these tiles cover
                // them.
                for (int jx = left; jx < right; jx++)
                {
                    // Same code-to-sheet mapping as the background layer.
                    if (CurrentLevel.Grid_FG[ix, jx] > 10 && CurrentLevel.Grid_FG[ix, jx] < 21)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 11) * (TileSize + 2) + 1,
                            1 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 20 && CurrentLevel.Grid_FG[ix, jx] < 31)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 21) * (TileSize + 2) + 1,
                            2 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 30 && CurrentLevel.Grid_FG[ix, jx] < 41)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 31) * (TileSize + 2) + 1,
                            3 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 40 && CurrentLevel.Grid_FG[ix, jx] < 51)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 41) * (TileSize + 2) + 1,
                            4 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 50 && CurrentLevel.Grid_FG[ix, jx] < 61)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 51) * (TileSize + 2) + 1,
                            5 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 60 && CurrentLevel.Grid_FG[ix, jx] < 71)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 61) * (TileSize + 2) + 1,
                            6 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 70 && CurrentLevel.Grid_FG[ix, jx] < 81)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 71) * (TileSize + 2) + 1,
                            7 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 80 && CurrentLevel.Grid_FG[ix, jx] < 91)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 81) * (TileSize + 2) + 1,
                            8 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 90 && CurrentLevel.Grid_FG[ix, jx] < 101)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 91) * (TileSize + 2) + 1,
                            9 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 100 && CurrentLevel.Grid_FG[ix, jx] < 111)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 101) * (TileSize + 2) + 1,
                            10 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 110 && CurrentLevel.Grid_FG[ix, jx] < 121)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 111) * (TileSize + 2) + 1,
                            11 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 120 && CurrentLevel.Grid_FG[ix, jx] < 131)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 121) * (TileSize + 2) + 1,
                            12 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 130 && CurrentLevel.Grid_FG[ix, jx] < 141)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 131) * (TileSize + 2) + 1,
                            13 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 140 && CurrentLevel.Grid_FG[ix, jx] < 151)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 141) * (TileSize + 2) + 1,
                            14 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    else if (CurrentLevel.Grid_FG[ix, jx] > 150 && CurrentLevel.Grid_FG[ix, jx] < 161)
                    {
                        // draw the current tile in it's correct postition
                        spriteBatch.Draw(tileset,
                            new Vector2(jx * TileSize, ix * TileSize),
                            new Rectangle((CurrentLevel.Grid_FG[ix, jx] - 151) * (TileSize + 2) + 1,
                            15 * (TileSize + 2) + 1, TileSize, TileSize), Color.White);
                    }
                    // Collision cells holding 8 get an orb drawn over the foreground tile.
                    if (CurrentLevel.Grid_Collision[ix, jx] == 8)
                    {
                        // The alpha rises and falls between 55 and 255: t=40 gives 55+80 = 135,
                        // and t=150 gives 255-100 = 155.
                        if (orbTimer < 100)
                            spriteBatch.Draw(orb,
                                new Vector2(jx * TileSize, ix * TileSize),
                                null,
                                new Color(255, 255, 255, 55 + orbTimer * 2),
                                0f,
                                new Vector2(0f),
                                1f,
                                SpriteEffects.None,
                                1f);
                        else
                            spriteBatch.Draw(orb,
                                new Vector2(jx * TileSize, ix * TileSize),
                                new Color(255, 255, 255, 255 - (orbTimer - 100) * 2));
                    }
                }
            }


            // Orb icon and counter sit at the top-left of the view, 620 and 555 px left of its
            // centre.
            spriteBatch.Draw(orb, Camera.FinalPosition - new Vector2(620, 340), Color.White);
            spriteBatch.DrawString(font, ": " + player.orbs.ToString(),Camera.FinalPosition - new Vector2(555, 330), Color.White);
            if (canPressA)
            {
                // The prompt is centred 20 px right of and 70 px above the player's position.
                DrawStringCentered(font, "press Z to read", player.position - new Vector2(-20, 70), Color.White);
            }

            if(convoFade>0)
            {
                // The box is 900x200 and slides up while it fades in: at convoFade 0 its top is
                // 177 px below the view centre, and at 255 it is 50 px below.
                spriteBatch.Draw(square, Camera.FinalPosition - new Vector2(450, -50 - (255-convoFade)/2), new Rectangle(0, 0, 900, 200), new Color(0, 0, 0, convoFade));

                if (DLines.Count > 0)
                {
                    // Lines with extraPic 1 are drawn left-aligned inside the box; all other lines
                    // are centred 150 px below the view centre.
                    if (DLines[0].extraPic == 1)
                        spriteBatch.DrawString(font, DLines[0].line.Substring(0, printLineLength), Camera.FinalPosition - new Vector2(420, -85), Color.White);
                    else
                        DrawStringCentered(font, DLines[0].line.Substring(0, printLineLength), Camera.FinalPosition - new Vector2(0, -150), Color.White); 
                
                    // The JUMP hint appears only once the whole line is shown, which is when the
                    // next JUMP press advances the dialogue.
                    if (printLineLength >= DLines[0].line.Length) 
                        spriteBatch.DrawString(font, "press JUMP", Camera.FinalPosition - new Vector2(-220, -190), new Color(255,255,255,convoFade));
                    
                }
            }
            
            // >title
            if (gamestate == "title")
            {
                // On the title screen the view is fully blacked out, with the logo on top and its
                // alpha taken from titleCounter.
                spriteBatch.Draw(square, new Rectangle(
                    (int)Camera.FinalPosition.X - 640,
                    (int)Camera.FinalPosition.Y - 360,
                    1280, 720), new Color(0, 0, 0, 255));
                // The logo is centred on the view, shifted 15 px right.
                spriteBatch.Draw(logo,
                    new Vector2((int)(Camera.FinalPosition.X) - (logo.Width / 2) + 15,
                        (int)Camera.FinalPosition.Y - logo.Height / 2), new Color(255, 255, 255, titleCounter));
            }
            if (gamestate == "playing")
            {
                // While playing, the black overlay's alpha trails the logo's by 60, so the level
                // shows through before the logo has fully faded.
                spriteBatch.Draw(square, new Rectangle(
                    (int)Camera.FinalPosition.X - 640,
                    (int)Camera.FinalPosition.Y - 360,
                    1280, 720), new Color(0, 0, 0, titleCounter - 60));
                spriteBatch.Draw(logo,
                    new Vector2((int)(Camera.FinalPosition.X) - (logo.Width / 2) + 15,
                        (int)Camera.FinalPosition.Y - logo.Height / 2), new Color(255, 255, 255, titleCounter));
            }
            // >win
            else if (gamestate == "win")
            {
                // The win image covers the whole 1280x720 view from its top-left corner.
                spriteBatch.Draw(win,
                    new Vector2((int)(Camera.FinalPosition.X) - 640,
                        (int)Camera.FinalPosition.Y - 360), Color.White);
            }
            //pause
            if (gamestate == "pause")
            {
                // An opaque black fill hides the level behind the pause text.
                spriteBatch.Draw(square, new Rectangle(
                        (int)Camera.FinalPosition.X - 640,
                        (int)Camera.FinalPosition.Y - 360,
                        1280, 720), new Color(0, 0, 0, 255));
                // Every pause line is centred horizontally on the view, with vertical offsets from
                // 120 px above to 285 px below its centre.
                DrawStringCentered(font2, "Pause", Camera.FinalPosition - new Vector2(0, 120), Color.White);
                DrawStringCentered(font, "press P to resume", Camera.FinalPosition - new Vector2(0, 0), Color.White);
                DrawStringCentered(font, "press Q to exit", Camera.FinalPosition - new Vector2(0, -40), Color.White);
                DrawStringCentered(font, "art by Alex Example  |  dev by Sam Sample", Camera.FinalPosition - new Vector2(0, -250), Color.White);
                DrawStringCentered(font, "song Forgotten Woods by Jordan Placeholder ", Camera.FinalPosition - new Vector2(0, -285), Color.White);

            }

            // fade transition overlay
            if (fadeAlpha != 0)
                spriteBatch.Draw(square, new Rectangle(
                    (int)Camera.FinalPosition.X - 640,
                    (int)Camera.FinalPosition.Y - 360,
                    1280, 720), new Color(0, 0, 0, (int)fadeAlpha));

            // End of sprite batch drawing
            spriteBatch.End();

            // This transition's black overlay is drawn last, so it covers the HUD and menus too.
            base.Draw(gameTime);
        }

        /// <summary>
        /// Subtracts half the measured text size and truncates to whole pixels; "press Z" measuring
        /// 100x20 at (500, 300) is drawn from (450, 290).
        /// </summary>
        public void DrawStringCentered(SpriteFont drawFont, string text, Vector2 textPosition, Color color)
        {
            Vector2 origin = drawFont.MeasureString(text) * .5f;
            textPosition.X = (int)(textPosition.X - origin.X);
            textPosition.Y = (int)(textPosition.Y - origin.Y);
            spriteBatch.DrawString(drawFont, text, textPosition, color);
        }

        /// <summary>
        /// Needs enemies, player and Camera to exist already; T must have a public parameterless
        /// constructor, and populateLevel runs before any grid is read.
        /// </summary>
        public void ChangeLevel<T>(Vector2 startPosition) where T : Level, new()
        {
            //Go through our array to clear our enemies lists
            for (int i = 0; i < 10; i++)
            {
                // Every enemy is killed first, so none carry over from the previous level.
                enemies[i].alive = false;
            }

            //create the new level
            CurrentLevel = new T();
            CurrentLevel.populateLevel();

            //do stuff like reset player position, and any other level specific things
            player.position = startPosition + new Vector2(16, 0); //offset only for level1, because lazy
            // The velocity is cleared so momentum from the old level does not carry into the new
            // one.
            player.velocity = Vector2.Zero;
            // Snap is called after the position is set, so the camera starts on the player's new
            // spot.
            Camera.Snap(player.position);


            //add enemies to level
            for (int x = 0; x < CurrentLevel.Grid_Collision.GetLength(0); x++)
            {
                // Here x walks rows and y walks columns, the reverse of their usual meaning, which
                // is why the spawn position below is (y*TileSize, x*TileSize - 50).
                for (int y = 0; y < CurrentLevel.Grid_Collision.GetLength(1); y++)
                {
                    // A cell holding 31 claims the first dead pool entry; with more than ten such
                    // cells, the extra cells get no enemy.
                    if (CurrentLevel.Grid_Collision[x, y] == 31)
                    {
                        for (int i = 0; i < 10; i++)
                            if (!enemies[i].alive)
                            {
                                enemies[i].alive = true;
                                // A cell at row 10, column 5 places the enemy at (320, 590), 50 px
                                // above the top of the cell.
                                enemies[i].position = new Vector2(y * TileSize, x * TileSize - 50);
                                enemies[i].startPosition = enemies[i].position;
                                enemies[i].velocity = 3;
                                enemies[i].frame = 0;
                                // Next(2) returns 0 or 1.
                                enemies[i].type = Game1.RandomNumber.Next(2);

                                // The break stops after one enemy, so each cell takes at most one
                                // pool entry.
                                break;
                            }
                    }
                } //end for() y index
            } // end for() x index
        }

        /// <summary>
        /// Returns the instance stored by the constructor.
        /// </summary>
        public static Game1 GetInstance()
        {
            return instance;
        }
        /// <summary>
        /// Returns true while a fade is in progress and false once fadeAlpha is 0 with fadeOut off.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime)
        {
            if (fadeOut)
            {
                // The sum is checked as an int before adding, so the byte never wraps; alpha 250
                // with a 16 ms frame gives 258, which is not below 255, so the else branch sets
                // 255 and loads the level.
                if (fadeAlpha + gameTime.ElapsedGameTime.Milliseconds / 2 < 255)
                    fadeAlpha += (byte)(gameTime.ElapsedGameTime.Milliseconds / 2);
                else
                {
                    fadeAlpha = 255;
                    fadeOut = false;

                    // Position is set here, but ChangeLevel overwrites it with the start point
                    // plus a 16 px X offset.
                    player.startPosition = fadeNewPosition;
                    player.position = player.startPosition;

                    // The level is loaded while the screen is fully black, and the next frames
                    // fade it in through the branch below.
                    if (fadeNewLevel == 1)
                    {
                        this.ChangeLevel<Level1>(fadeNewPosition);
                    }
                    else if (fadeNewLevel == 2)
                    {
                        this.ChangeLevel<Level2>(fadeNewPosition);
                    }
                    else if (fadeNewLevel == 3)
                    {
                        this.ChangeLevel<Level3>(fadeNewPosition);
                    }
                    else if (fadeNewLevel == 4)
                    {
                        this.ChangeLevel<Level4>(fadeNewPosition);
                    }
                    else if (fadeNewLevel == 5)
                    {
                        //picking up resources
                        player.hasDash = true;
                        // hasDash is set before this level loads.
                        this.ChangeLevel<Level5>(fadeNewPosition);
                    }
                    else if (fadeNewLevel == 6)
                    {
                        // hasDoubleJump is granted the same way before Level6 loads.
                        player.hasDoubleJump = true;
                        this.ChangeLevel<Level6>(fadeNewPosition);
                    }
                    else if (fadeNewLevel == 7)
                    {
                        // No level is loaded; the win state restarts titleCounter from 0 and stops
                        // the music.
                        titleCounter = 0;
                        CurrentMusic.Stop(AudioStopOptions.Immediate);
                        gamestate = "win";
                    }
                }

                // Gamepad vibration is stopped on every frame of a fade.
                GamePad.SetVibration(ControllingPlayer, 0, 0);

                return true;
            }
            else if (fadeAlpha > 0)
            {
                // Checked as an int, like the fade-out; alpha 5 with a 16 ms frame gives -3, so it
                // is set to 0 instead of wrapping.
                if (fadeAlpha - gameTime.ElapsedGameTime.Milliseconds / 2 > 0)
                    fadeAlpha -= (byte)(gameTime.ElapsedGameTime.Milliseconds / 2);
                else
                {
                    fadeAlpha = 0;

                }

                GamePad.SetVibration(ControllingPlayer, 0, 0);

                return true;
            }

            // Reached only when no fade is active.
            return false;
        }
    }
}
