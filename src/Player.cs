/*
 * Runs the player character's per-frame movement, collision, combat and interaction logic, then
 * draws the matching sprite. CustomUpdate reads the current and previous gamepad and keyboard
 * states to detect button presses, and picks one of three modes: hanging from a ledge, the middle
 * frame of an attack swing, or normal play. Normal play applies a fixed sequence: horizontal
 * input, regeneration, dash movement, a vertical pass against the level's collision grid, a
 * horizontal pass, then signs, jumping, doors, dashing, gravity and attack start. Because that
 * order feeds each pass's result into the next, moving a block changes how the player moves.
 * CustomDraw only reads the flags and frame counter that CustomUpdate leaves behind.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GALVEVEL
{
    /// <summary>
    /// Keeps its own position and velocity in pixels and reaches into the owning Game1 for input
    /// states, the current level grid, enemies, sounds and dialogue.
    /// </summary>
    public class Player
    {
        Game1 game;
        Texture2D spriteSheet;
        Texture2D animations;
        Texture2D attack;

        /// <summary>
        /// Milliseconds since the last animation frame advance; reset once it passes 90.
        /// </summary>
        float animTimer;

        /// <summary>
        /// Top-left corner of the collision box, not the sprite's origin; CustomDraw subtracts
        /// per-pose offsets from it.
        /// </summary>
        public Vector2 position = new Vector2(448, 1536);
        /// <summary>
        /// Respawn point used by Die and the bounds checks. It stays at the origin until a tile
        /// with value 9 is touched.
        /// </summary>
        public Vector2 startPosition = Vector2.Zero;
        public Vector2 velocity = Vector2.Zero;
        /// <summary>
        /// Starts at 45 degrees but the normal update branch sets it to 0 every frame before
        /// drawing uses it.
        /// </summary>
        public float rotation = MathHelper.ToRadians(45f);
        /// <summary>
        /// WIDTH and HEIGHT size the collision box in pixels, used both for overlap tests and for
        /// snapping the box against tile edges.
        /// </summary>
        public int WIDTH = 32;
        public int HEIGHT = 130;
        /// <summary>
        /// Caps horizontal speed in both directions and also caps downward velocity.
        /// </summary>
        float MOVE_SPEED = 6;
        /// <summary>
        /// Added to position.Y directly each airborne frame, on top of velocity.Y, so the fall per
        /// frame can reach 6 + 8.5 = 14.5 pixels.
        /// </summary>
        float GRAVITY = 8.5f;
        /// <summary>
        /// 1 means facing right and 0 facing left; set by the last horizontal input.
        /// </summary>
        public int masterDirection = 1;
        public bool onGround = false;

        public int orbs = 0;

        int MAXhealth = 1000;
        int MAXmana = 1000;
        /// <summary>
        /// health and mana regenerate slowly in the normal update and are capped by MAXhealth and
        /// MAXmana only as far as the regeneration check allows.
        /// </summary>
        public float health = 1000;
        public float mana = 1000;
        float magicTimer = 0;
        Color magicColour = Color.Black;
        /// <summary>
        /// Per-airtime permissions, refreshed on landing or while hanging and consumed by one dash
        /// or one air jump.
        /// </summary>
        bool canDash = false, canDoubleJump = false;
        /// <summary>
        /// Unlock flags; jumping in the air and dashing need both the unlock and the matching
        /// per-airtime permission.
        /// </summary>
        public bool hasDoubleJump = false, hasDash = false;
        bool DASHING = false;
        /// <summary>
        /// Milliseconds since the last dash started; a new dash needs more than 500.
        /// </summary>
        float dashingtimer = 0;
        /// <summary>
        /// Remaining dash frames. Each frame of a dash moves the player 22 pixels, so the starting
        /// value of 15 covers 330 pixels. Vertical movement and velocity-based horizontal movement
        /// are skipped while it is above 0.
        /// </summary>
        int dashingCounter = 0;
        /// <summary>
        /// Direction captured when a dash starts, so turning mid-dash does not change its course.
        /// </summary>
        int magicDirection = 0;
        bool hanging = false;
        bool attacking = false;
        /// <summary>
        /// Shared animation frame index, 0 to 7 for running and 0 to 3 while attacking.
        /// </summary>
        int frame;

        /// <summary>
        /// Loads the three sprite sheets through the game's content manager; the Game1 passed in
        /// must already have its Content set up.
        /// </summary>
        public Player(Game1 game1)
        {
            this.game = game1;
            spriteSheet = game.Content.Load<Texture2D>("Sprites/run_fixed");
            attack = game.Content.Load<Texture2D>("Sprites/attack");
            animations = game.Content.Load<Texture2D>("Sprites/animations");
        }

        /// <summary>
        /// gps and pgps are this frame's and last frame's gamepad states; a press counts only on
        /// the frame a button goes from released to pressed. Keyboard presses use the same edge
        /// test on game.kbs and game.pkbs.
        /// </summary>
        public void CustomUpdate(GameTime gameTime, GamePadState gps, GamePadState pgps)
        {
            // Serves as horizontal acceleration, ground friction, the dead zone for snapping small
            // velocities to zero, and the per-frame gravity added to velocity.Y.
            float GROUND_FRICTION = 0.5f;

            // Both timers use whole milliseconds of elapsed game time, so they advance at the same
            // rate whatever the frame rate.
            dashingtimer += gameTime.ElapsedGameTime.Milliseconds;
            animTimer += gameTime.ElapsedGameTime.Milliseconds;
            // With the frame advancing every 90+ ms, an attack's four frames last roughly 360 ms
            // before the reset below ends it.
            if (animTimer > 90) {
                animTimer = 0;
                frame++;
                if (frame > 7) frame = 0;
                // The attack sheet has only four frames, so the swing ends once the frame passes
                // 3, and the counter returns to 0 for the next animation.
                if (frame > 3 && attacking) { 
                    frame = 0;
                    attacking = false;
                }
            }

            // Hanging skips all physics, so the player stays fixed at the ledge until dash or jump
            // releases them, and both air abilities are refreshed.
            if (hanging) {
                DASHING = false;
                canDoubleJump = true;
                canDash = true;

                // Letting go pushes the player 2 pixels per frame away from the wall they face, so
                // the next update's collision does not catch the same ledge.
                if ((gps.Buttons.B == ButtonState.Pressed && pgps.Buttons.B == ButtonState.Released) ||
                    (game.kbs.IsKeyDown(game.DASH) && game.pkbs.IsKeyUp(game.DASH)))
                {
                    hanging = false;
                    game.soundBank.PlayCue("fall");
                    if (masterDirection == 0)
                    {
                        velocity.X = 2;
                    }
                    if (masterDirection == 1)
                    {
                        velocity.X = -2;
                    }
                }
                // Jumping from a hang sets the same -22 upward velocity as a normal jump; gravity
                // resumes on the next update.
                if ((gps.Buttons.A == ButtonState.Pressed && pgps.Buttons.A == ButtonState.Released) ||
                    (game.kbs.IsKeyDown(game.JUMP) && game.pkbs.IsKeyUp(game.JUMP)))
                {
                    hanging = false;
                    velocity.Y = -22;
                    game.soundBank.PlayCue("jump");
                }
            }
            else if (attacking && frame == 2) { // attacking colision detection
                // During frame 2 of the swing the whole normal branch is skipped, so the player
                // neither moves nor falls for that animation step.
                Rectangle playerRect = new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT);
                // Assumes game.enemies holds at least 10 entries and checks exactly the first 10.
                for (int i = 0; i < 10; i++) {
                    if (game.enemies[i].alive) {
                        // The hit area is 210 by 200 pixels starting 100 pixels up and left of the
                        // enemy position, far larger than the enemy's body.
                        Rectangle enemyRect = new Rectangle((int)game.enemies[i].position.X - 100, (int)game.enemies[i].position.Y - 100, 210, 200);
                        if (playerRect.Intersects(enemyRect)) {

                            // An enemy dies only if the player is behind it: facing right,
                            // standing to its left, and the enemy moving right, or the mirror
                            // case. A player at x=100 facing right hits an enemy at x=150 only
                            // while its velocity is above 0.
                            if (masterDirection == 1) {
                                if (position.X < game.enemies[i].position.X && game.enemies[i].velocity > 0) {
                                    game.enemies[i].alive = false;
                                }
                            }
                            else {
                                if (position.X > game.enemies[i].position.X && game.enemies[i].velocity < 0) {
                                    game.enemies[i].alive = false;
                                }
                            }
                        } 
                    }
                }
            }
            else
            {
                // Stick input needs more than 0.3 deflection. Each held frame adds 0.5 to
                // velocity, so reaching the 6 cap takes 12 frames.
                if (gps.ThumbSticks.Left.X > .3f || game.kbs.IsKeyDown(Keys.Right))
                {
                    masterDirection = 1;
                    velocity.X += GROUND_FRICTION;
                }
                else if (gps.ThumbSticks.Left.X < -.3f || game.kbs.IsKeyDown(Keys.Left))
                {
                    masterDirection = 0;
                    velocity.X -= GROUND_FRICTION;
                }
                else
                {
                    // Without input, speed decays by 0.5 per frame on the ground but only 0.1 in
                    // the air, so jumps keep most of their momentum.
                    if (onGround)
                    {
                        if (velocity.X > 0) velocity.X -= GROUND_FRICTION;
                        if (velocity.X < 0) velocity.X += GROUND_FRICTION;
                    }
                    else
                    {
                        if (velocity.X > 0) velocity.X -= 0.1f;
                        if (velocity.X < 0) velocity.X += 0.1f;
                    }
                }

                // Clamp first, then snap: any speed between -0.5 and 0.5 becomes 0, so air drag of
                // 0.1 leaves a small residue, such as 0.3, that is cleared here instead of
                // drifting.
                if (velocity.X > MOVE_SPEED) velocity.X = MOVE_SPEED;
                if (velocity.X < -MOVE_SPEED) velocity.X = -MOVE_SPEED;
                // The same snap also zeroes small vertical velocity, which matters at the peak of
                // a jump.
                if (velocity.X > -GROUND_FRICTION && velocity.X < GROUND_FRICTION) velocity.X = 0;
                if (velocity.Y > -GROUND_FRICTION && velocity.Y < GROUND_FRICTION) velocity.Y = 0;

                if (magicTimer > 0)
                {
                    magicTimer -= gameTime.ElapsedGameTime.Milliseconds;
                }

                // Regeneration is per update, not per millisecond: 0.2 mana and 0.05 health each
                // frame.
                if (mana < MAXmana) mana += 0.2f;
                if (health < MAXhealth) health += 0.05f;

                // Dash movement moves position directly and ignores velocity; the horizontal
                // collision pass below can still cut it short.
                if (dashingCounter > 0)
                {
                    dashingCounter--;
                    if (magicDirection == 1)
                    {
                        position.X += 22;
                    }
                    else if (magicDirection == 0)
                    {
                        position.X -= 22;
                    }
                    if (dashingCounter < 1) DASHING = false;
                }
                if (dashingCounter < 1) DASHING = false;


                // GRAVITY !!!!

                int gridRows = game.CurrentLevel.Grid_Collision.GetLength(0);
                // Only tiles near the player are tested: 2 columns either side of the top-left
                // cell and from 2 rows above to 4 rows below, which covers the 130-pixel height.
                // The end values are exclusive.
                int gridCols = game.CurrentLevel.Grid_Collision.GetLength(1);
                int startCol = (int)(position.X / Game1.TileSize) - 2;
                int endCol = (int)(position.X / Game1.TileSize) + 2;
                int startRow = (int)(position.Y / Game1.TileSize) - 2;
                int endRow = (int)(position.Y / Game1.TileSize) + 4;

                // Clamping keeps the window inside Grid_Collision, so positions near a level edge
                // do not index outside the array.
                if (startCol < 0) startCol = 0;
                if (endCol > gridCols) endCol = gridCols;
                if (startRow < 0) startRow = 0;
                if (endRow > gridRows) endRow = gridRows;

                rotation = 0;

                // The vertical pass is skipped during a dash, which keeps the player at a constant
                // height for the dash's duration.
                if (dashingCounter < 1)
                {
                    // velocity.Y is applied first, then gravity only if the previous frame ended
                    // airborne; onGround is then cleared and recomputed by the collisions below.
                    position.Y += velocity.Y;
                    if (!onGround) position.Y += GRAVITY;
                    onGround = false;


                    // The box is built once before the loop, so several overlapping tiles are all
                    // tested against the pre-correction position.
                    Rectangle playerRect = new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT);

                    for (int row = startRow; row < endRow; row++)
                    {
                        for (int col = startCol; col < endCol; col++)
                        {
                            // Cells with 0 are empty; 1 and 10 are solid squares, 2 to 7 are
                            // sloped floors, and 8 and 9 only matter in the horizontal pass.
                            if (game.CurrentLevel.Grid_Collision[row, col] > 0)
                            {
                                Rectangle gridRect = new Rectangle(col * Game1.TileSize, row * Game1.TileSize, Game1.TileSize, Game1.TileSize);

                                if (playerRect.Intersects(gridRect))
                                {
                                    #region FULL SQUARE GRID COLLISION

                                    // Solid tiles resolve by comparing the box top with the tile
                                    // top: a box whose top is below the tile top is treated as
                                    // hitting it from underneath.
                                    if (game.CurrentLevel.Grid_Collision[row, col] == 1 || game.CurrentLevel.Grid_Collision[row, col] == 10)
                                    {
                                        // Head hit: the box is placed just under the tile and fast
                                        // upward speed is cut to -15, so the jump ends more
                                        // quickly.
                                        if (position.Y > row * Game1.TileSize)
                                        {
                                            position.Y = row * Game1.TileSize + Game1.TileSize;
                                            if (velocity.Y < -15) velocity.Y = -15;
                                        }
                                        else
                                        {
                                            // Landing: velocity.Y is set to 4 so that next frame
                                            // the box sinks 4 pixels into the floor, the landing
                                            // branch fires again and onGround stays true.
                                            // Otherwise gravity would switch back on every other
                                            // frame.
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;
                                            if (velocity.Y < -1) velocity.Y = -1;
                                            // Puts the box's bottom exactly on the tile top.
                                            // Rectangle.Intersects treats shared edges as not
                                            // overlapping, so the horizontal pass will not push
                                            // the player sideways off this floor.
                                            position.Y = row * Game1.TileSize - HEIGHT;
                                        }
                                        #endregion
                                    }
                                    #region angled blocks
                                    else if (game.CurrentLevel.Grid_Collision[row, col] == 2 && gridRect.Intersects(new Rectangle((int)position.X + WIDTH - 2, (int)position.Y + HEIGHT - 20, 2, 20)))
                                    {
                                        // Tile 2 slopes up to the right by half a tile across its
                                        // width, probed by a 2 by 20 strip at the box's
                                        // bottom-right corner. The floor height is tile bottom
                                        // minus half the distance of the right edge into the tile:
                                        // at the tile's left edge it is the tile bottom, at its
                                        // right edge half a tile higher.
                                        if (position.Y + HEIGHT > row * Game1.TileSize + Game1.TileSize - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f)
                                        {
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;

                                            position.Y = row * Game1.TileSize + Game1.TileSize - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f - HEIGHT;
                                        }
                                    }
                                    else if (game.CurrentLevel.Grid_Collision[row, col] == 3 && gridRect.Intersects(new Rectangle((int)position.X + WIDTH - 2, (int)position.Y + HEIGHT - 20, 2, 20)))
                                    {
                                        // Same half-slope as tile 2 but anchored 32 pixels below
                                        // the tile top rather than at its bottom, so the surface
                                        // sits higher in the cell.
                                        if (position.Y + HEIGHT > row * Game1.TileSize + 32 - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f)
                                        {
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;

                                            position.Y = row * Game1.TileSize + 32 - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f - HEIGHT;
                                        }
                                    }
                                    else if (game.CurrentLevel.Grid_Collision[row, col] == 4 && gridRect.Intersects(new Rectangle((int)position.X + WIDTH - 2, (int)position.Y + HEIGHT - 20, 2, 20)))
                                    {
                                        // Tile 4 is a full 45-degree slope rising to the right:
                                        // each pixel the right edge moves into the tile raises the
                                        // floor by one pixel, from the tile bottom to the tile
                                        // top.
                                        if (position.Y + HEIGHT > row * Game1.TileSize + (col * Game1.TileSize + Game1.TileSize - (position.X + WIDTH)))
                                        {
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;

                                            position.Y = row * Game1.TileSize + (col * Game1.TileSize + Game1.TileSize - (position.X + WIDTH)) - HEIGHT;
                                        }
                                    }
                                    else if (game.CurrentLevel.Grid_Collision[row, col] == 5 && gridRect.Intersects(new Rectangle((int)position.X, (int)position.Y + HEIGHT - 20, 2, 20)))
                                    {
                                        // Tiles 5 to 7 mirror 4, 3 and 2 and probe the box's
                                        // bottom-left corner instead. Here the floor drops by one
                                        // pixel for each pixel the left edge moves right into the
                                        // tile.
                                        if (position.Y + HEIGHT > row * Game1.TileSize + (position.X - col * Game1.TileSize))
                                        {
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;

                                            position.Y = row * Game1.TileSize + (position.X - col * Game1.TileSize) - HEIGHT;
                                        }
                                    }
                                    else if (game.CurrentLevel.Grid_Collision[row, col] == 6 && gridRect.Intersects(new Rectangle((int)position.X, (int)position.Y + HEIGHT - 20, 2, 20)))
                                    {
                                        // Mirror of tile 3: measured from the tile's right edge
                                        // back to the box's left edge and anchored 32 pixels below
                                        // the tile top.
                                        if (position.Y + HEIGHT > row * Game1.TileSize + 32 - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f))
                                        {
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;


                                            position.Y = row * Game1.TileSize + 32 - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f) - HEIGHT;
                                        }
                                    }
                                    else if (game.CurrentLevel.Grid_Collision[row, col] == 7 && gridRect.Intersects(new Rectangle((int)position.X, (int)position.Y + HEIGHT - 20, 2, 20)))
                                    {
                                        // Mirror of tile 2: the floor is half a tile higher at the
                                        // tile's left edge than at its right.
                                        if (position.Y + HEIGHT > row * Game1.TileSize + Game1.TileSize - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f))
                                        {
                                            onGround = true;
                                            velocity.Y = 4;
                                            canDash = true;
                                            canDoubleJump = true;


                                            position.Y = row * Game1.TileSize + Game1.TileSize - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f) - HEIGHT;
                                        }
                                    }
                                     #endregion
                                }
                            }
                        }
                    }
                }

                // HORIZONTAL OPERATIONS !!!

                if (dashingCounter < 1)
                {
                    // Horizontal movement runs after the vertical correction, so the box tested
                    // below is already standing on any floor it landed on.
                    position.X += velocity.X;
                }

                // Unlike the vertical pass, this box is rebuilt after each push-out, so later
                // tiles in the loop see the corrected position.
                Rectangle horizr = new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT);

                for (int row = startRow; row < endRow; row++)
                {
                    for (int col = startCol; col < endCol; col++)
                    {
                        if (game.CurrentLevel.Grid_Collision[row, col] > 0)
                        {
                            Rectangle gridRect = new Rectangle(col * Game1.TileSize, row * Game1.TileSize, Game1.TileSize, Game1.TileSize);

                            if (horizr.Intersects(gridRect))
                            {
                                if (game.CurrentLevel.Grid_Collision[row, col] == 1 || game.CurrentLevel.Grid_Collision[row, col] == 10)
                                {
                                    // Hitting a wall ends any dash at once by zeroing the
                                    // remaining dash frames.
                                    dashingCounter = 0;
                                    // The push direction depends only on which side of the tile's
                                    // left edge the box's left edge is, not on velocity.
                                    if (position.X > col * Game1.TileSize)
                                    {
                                        position.X = col * Game1.TileSize + Game1.TileSize;
                                    }
                                    else
                                    {
                                        position.X = col * Game1.TileSize - WIDTH;
                                    }
                                    horizr = new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT);
                                }

                                // Tile 10 is a solid square with a grabbable ledge on each side.
                                // The push-out above has already run, so the tests here start from
                                // a box touching the wall.
                                if (game.CurrentLevel.Grid_Collision[row, col] == 10)
                                {
                                    // Facing left with the box to the tile's right. A 1 by 10
                                    // strip at the box's left edge, 60 pixels down, must meet a 2
                                    // by 8 strip 63 pixels into the tile and 60 down. That happens
                                    // only when the box top is within about 9 pixels of the tile
                                    // top; for example, position.Y = tile top + 3 gives rows 63 to
                                    // 73 against 60 to 68, which overlap.
                                    if (position.X > col * Game1.TileSize && masterDirection == 0)
                                    {
                                        horizr = new Rectangle((int)position.X - 1, (int)position.Y + 60, 1, 10);
                                        gridRect = new Rectangle(col * Game1.TileSize + 63, row * Game1.TileSize + 60, 2, 8);
                                        if (horizr.Intersects(gridRect))
                                        {
                                            // Grabbing snaps the box top to the tile top and stops
                                            // all motion; the hanging branch then takes over next
                                            // update.
                                            position.Y = row * Game1.TileSize;
                                            hanging = true;
                                            velocity = Vector2.Zero;
                                        }
                                    }
                                    else if (position.X < col * Game1.TileSize && masterDirection == 1)
                                    {
                                        // Facing right, the box is first pressed against the
                                        // tile's left side so its right-edge strip lines up with
                                        // the strip just left of the tile.
                                        position.X = col * Game1.TileSize - WIDTH;

                                        horizr = new Rectangle((int)position.X + WIDTH, (int)position.Y + 60, 1, 10);
                                        gridRect = new Rectangle(col * Game1.TileSize - 1, row * Game1.TileSize + 60, 2, 8);
                                        if (horizr.Intersects(gridRect))
                                        {
                                            position.Y = row * Game1.TileSize;
                                            hanging = true;
                                            velocity = Vector2.Zero;
                                        }
                                    }
                                    // The probe rectangles are discarded so the remaining checks
                                    // for this tile and later tiles use full-size rectangles
                                    // again.
                                    horizr = new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT);
                                    gridRect = new Rectangle(col * Game1.TileSize, row * Game1.TileSize, Game1.TileSize, Game1.TileSize);
                                }
                                #region Angled horiz square
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 2 && gridRect.Intersects(new Rectangle((int)position.X + WIDTH - 2, (int)position.Y + HEIGHT - 20, 2, 20)))
                                {
                                    // The slope handling here repeats the vertical pass's height
                                    // formulas so walking sideways into a slope lifts the player
                                    // onto it, but it does not set onGround or touch velocity.
                                    if (position.Y + HEIGHT > row * Game1.TileSize + Game1.TileSize - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f)
                                    {
                                        position.Y = row * Game1.TileSize + Game1.TileSize - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f - HEIGHT;
                                    }
                                }
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 3 && gridRect.Intersects(new Rectangle((int)position.X + WIDTH - 2, (int)position.Y + HEIGHT - 20, 2, 20)))
                                {
                                    if (position.Y + HEIGHT > row * Game1.TileSize + 32 - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f)
                                    {
                                        position.Y = row * Game1.TileSize + 32 - ((position.X + WIDTH) - col * Game1.TileSize) * 0.5f - HEIGHT;
                                    }
                                }
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 4 && gridRect.Intersects(new Rectangle((int)position.X + WIDTH - 2, (int)position.Y + HEIGHT - 20, 2, 20)))
                                {
                                    if (position.Y + HEIGHT > row * Game1.TileSize + (col * Game1.TileSize + Game1.TileSize - (position.X + WIDTH)))
                                    {
                                        position.Y = row * Game1.TileSize + (col * Game1.TileSize + Game1.TileSize - (position.X + WIDTH)) - HEIGHT;
                                    }
                                }
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 5 && gridRect.Intersects(new Rectangle((int)position.X, (int)position.Y + HEIGHT - 20, 2, 20)))
                                {
                                    if (position.Y + HEIGHT > row * Game1.TileSize + (position.X - col * Game1.TileSize))
                                    {
                                        position.Y = row * Game1.TileSize + (position.X - col * Game1.TileSize) - HEIGHT;
                                    }
                                }
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 6 && gridRect.Intersects(new Rectangle((int)position.X, (int)position.Y + HEIGHT - 20, 2, 20)))
                                {
                                    if (position.Y + HEIGHT > row * Game1.TileSize + 32 - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f))
                                    {
                                        position.Y = row * Game1.TileSize + 32 - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f) - HEIGHT;
                                    }
                                }
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 7 && gridRect.Intersects(new Rectangle((int)position.X, (int)position.Y + HEIGHT - 20, 2, 20)))
                                {
                                    if (position.Y + HEIGHT > row * Game1.TileSize + Game1.TileSize - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f))
                                    {
                                        position.Y = row * Game1.TileSize + Game1.TileSize - ((col * Game1.TileSize + Game1.TileSize - (position.X)) * 0.5f) - HEIGHT;
                                    }
                                }
                                #endregion
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 8)
                                {
                                    // Clearing the cell to 0 means each orb tile is counted and
                                    // its sound played only once.
                                    orbs++;
                                    game.CurrentLevel.Grid_Collision[row, col] = 0;
                                    game.soundBank.PlayCue("powerup");
                                }
                                else if (game.CurrentLevel.Grid_Collision[row, col] == 9)
                                {
                                    // Touching a tile 9 makes its top-left corner the new respawn
                                    // point.
                                    startPosition = new Vector2(col * Game1.TileSize, row * Game1.TileSize);
                                }
                            }
                        }
                    }
                }

                // Signs ?!?

                game.canPressA = false;
                // canPressA is recomputed from scratch every frame, so it is true only while the
                // final box overlaps a sign.
                foreach (Sign sign in game.CurrentLevel.Signs)
                {
                    Rectangle signRect = new Rectangle((int)sign.position.X, (int)sign.position.Y, Game1.TileSize, Game1.TileSize);
                    if (signRect.Intersects(horizr))
                    {
                        game.canPressA = true;
                    }
                }



                // JUMPING !!!

                if (((gps.Buttons.A == ButtonState.Pressed && pgps.Buttons.A == ButtonState.Released) ||
                    (game.kbs.IsKeyDown(game.JUMP) && game.pkbs.IsKeyUp(game.JUMP) && !game.canPressA)) && ((onGround) || canDoubleJump && hasDoubleJump))
                {
                    // Keyboard jumps are blocked at a sign so the same key can read it, but
                    // gamepad A still jumps. The ability test reads as onGround, or both
                    // canDoubleJump and hasDoubleJump, because && binds tighter than ||.
                    velocity.Y = -22;
                    // Only an air jump uses up canDoubleJump. Even so, a -22 jump rises only while
                    // velocity.Y stays below -8.5, since gravity adds 8.5 per frame, which is
                    // roughly 27 frames.
                    if(!onGround)canDoubleJump = false;
                    game.soundBank.PlayCue("jump");
                }


                // DOORS !!!
                horizr = new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT);

                // The door trigger is a 300 by 300 square extending upward from the door position;
                // only the first overlapping door starts the fade.
                foreach (Door door in game.CurrentLevel.Doors)
                {
                    Rectangle doorRect = new Rectangle((int)door.position.X, (int)door.position.Y - 300, 300, 300);

                    if (doorRect.Intersects(horizr))
                    {
                        game.fadeOut = true;
                        game.fadeNewLevel = door.newLevel;
                        game.fadeNewPosition = door.newPosition;
                        break;
                    }
                }

                // READING SIGNS !!!

                if (game.kbs.IsKeyDown(game.JUMP) && game.pkbs.IsKeyUp(game.JUMP))
                {
                    // Sign reading listens only to the keyboard JUMP key, matching the block on
                    // keyboard jumping above.
                    foreach (Sign sign in game.CurrentLevel.Signs)
                    {
                        Rectangle signRect = new Rectangle((int)sign.position.X, (int)sign.position.Y, Game1.TileSize, Game1.TileSize);
                        if (signRect.Intersects(horizr))
                        {
                            game.soundBank.PlayCue("button1");
                            attacking = false;
                            // Sign numbers without a case, such as 3 or 8, show the default line.
                            switch (sign.num)
                            {
                                case 1:
                                    game.DLines.Add(new DialogueLine("Your village has been slaughtered, but you managed to\nescape into the woods. Use the arrow keys to move.\nPress Z to JUMP."));
                                    break;
                                case 2:
                                    game.DLines.Add(new DialogueLine("Did you know, if you need to pause the game for a\nsecond, you can press P.\n"));
                                    break;
                                case 4:
                                    game.DLines.Add(new DialogueLine("There are guards in the woods looking for you. You can\nattack by pressing C, but a head on fight is suicide.\nBetter to attack from behind."));
                                    break;
                                case 5:
                                    game.DLines.Add(new DialogueLine("You have collected enough orbs to unlock the DASH\nability. Press X to dash.\n"));
                                    break;
                                case 6:
                                    game.DLines.Add(new DialogueLine("You have collected enough orbs to unlock the DOUBLE\nJUMP ability. Press Z to jump again."));
                                    break;
                                case 7:
                                    game.DLines.Add(new DialogueLine("Collecting the glowing blue orbs will unlock special\nabilities in later levels."));
                                    break;
                                case 9:
                                    game.DLines.Add(new DialogueLine("Sadly, this is the end. We wanted to make more levels\nbut we ran out of time. Isn't that always the way. Thanks\nfor making it this far. We hope you had fun."));
                                    break;
                                default:
                                    game.DLines.Add(new DialogueLine("blank sign"));
                                    break;
                            }
                            // Only one sign is read per press, even if several overlap the player.
                            break;
                        }
                    }
                }

                // DASHING !!!

                if (((gps.Buttons.Y == ButtonState.Pressed && pgps.Buttons.Y == ButtonState.Released) ||
                    (game.kbs.IsKeyDown(game.DASH) && game.pkbs.IsKeyUp(game.DASH))) && canDash && dashingtimer > 500 && hasDash)
                {
                    // Dashing uses gamepad Y here but B while hanging. It needs canDash, the
                    // unlock and more than 500 ms since the last dash; it does not check mana.
                    dashingtimer = 0;
                    game.soundBank.PlayCue("dash");
                    magicDirection = masterDirection;
                    DASHING = true;
                    canDash = false;
                    // Dash frames are consumed earlier in the next updates, before the vertical
                    // pass, so the player moves 22 pixels per frame for 15 frames.
                    dashingCounter = 15;
                    mana -= 100f;
                }


                // OPERATING GRAVITY !!!

                if (!onGround) velocity.Y += GROUND_FRICTION;
                // Only downward speed is capped here; upward speed from a jump is left untouched.
                if (velocity.Y > MOVE_SPEED) velocity.Y = MOVE_SPEED;

                // BEGINNING ATTACKING !!!-C------------------------------------------------------

                if (game.kbs.IsKeyDown(game.ATTACK) && game.pkbs.IsKeyUp(game.ATTACK))
                {
                    game.soundBank.PlayCue("attack");
                    game.soundBank.PlayCue("jump");
                    // Starting an attack restarts the frame counter at 0 and nudges the player 10
                    // pixels forward. animTimer is not reset, so the first frame may be shorter
                    // than 90 ms.
                    attacking = true;
                    frame = 0;
                    if (masterDirection == 1) {
                        position.X += 10;
                    }
                    else {
                        position.X -= 10;
                    }
                }
            }


            // SYSTEMS !!!

            if (dashingCounter == 0) dashingCounter--;
            // After a dash's last frame the counter goes to -1. The dash checks all use "< 1", so
            // 0 and -1 behave the same. Leaving the grid to the left, right or bottom moves the
            // player back to startPosition but keeps velocity. Die, by contrast, also zeroes
            // velocity.
            if (position.X < 0) position = startPosition;
            if (position.X > game.CurrentLevel.Grid_Collision.GetLength(1) * Game1.TileSize) position = startPosition;
            if (position.Y > game.CurrentLevel.Grid_Collision.GetLength(0) * Game1.TileSize) position = startPosition;
        }

        /// <summary>
        /// Restarts the player at the respawn point with no momentum; flags such as hanging or
        /// attacking are left as they are.
        /// </summary>
        public void Die()
        {
            position = startPosition;
            velocity = Vector2.Zero;
        }

        /// <summary>
        /// Picks one pose by priority: dash, then hanging, then attack, then running, idle or
        /// airborne. The offset subtracted from position differs by facing so the flipped sprite
        /// stays aligned over the 32-pixel-wide collision box.
        /// </summary>
        public void CustomDraw(SpriteBatch spriteBatch)
        {          
            SpriteEffects flip = SpriteEffects.None;
            float sc = 1f;

            // Sheets face right, so facing left mirrors them horizontally.
            if (masterDirection == 0) { flip = SpriteEffects.FlipHorizontally; }
            // Dash and hang poses are single fixed regions of the animations sheet and ignore
            // rotation.
            if (DASHING == true)
            {
                if (masterDirection == 1)
                {
                    spriteBatch.Draw(animations, position - new Vector2(160, 40), new Rectangle(0, 200, 300, 187), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                }
                else
                {
                    spriteBatch.Draw(animations, position - new Vector2(100, 40), new Rectangle(0, 200, 300, 187), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                }
            }
            else if (hanging == true)
            {
                if (masterDirection == 0)
                    spriteBatch.Draw(animations, position - new Vector2(50, 10), new Rectangle(0, 0, 160, 200), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                else
                    spriteBatch.Draw(animations, position - new Vector2(70, 10), new Rectangle(0, 0, 160, 200), Color.White, 0, Vector2.Zero, sc, flip, 1f);
            }
            else if (attacking) {
                if (masterDirection == 1)
                {
                    // The attack sheet is split into four equal columns, and frame, which is 0 to
                    // 3 while attacking, selects one.
                    spriteBatch.Draw(attack, position - new Vector2(85, 90), new Rectangle(frame * (attack.Width / 4), 0, attack.Width / 4, attack.Height), Color.White, rotation, Vector2.Zero, 0.95f, flip, 1f);
                }
                else
                {
                    spriteBatch.Draw(attack, position - new Vector2(60, 90), new Rectangle(frame * (attack.Width / 4), 0, attack.Width / 4, attack.Height), Color.White, rotation, Vector2.Zero, 0.95f, flip, 1f);
                }
            }
            else
            {
                if (onGround)
                {
                    // Running frames are drawn only on the ground above 1.5 pixels per frame; the
                    // run sheet is split into eight columns, one per frame value.
                    if (velocity.X > 1.5f || velocity.X < -1.5f)
                    {
                        if (masterDirection == 0)
                        {
                            spriteBatch.Draw(spriteSheet, position - new Vector2(65, 15), new Rectangle(frame * (spriteSheet.Width / 8), 0, spriteSheet.Width / 8, spriteSheet.Height), Color.White, rotation, Vector2.Zero, sc, flip, 1f);
                        }
                        else
                        {
                            spriteBatch.Draw(spriteSheet, position - new Vector2(105, 15), new Rectangle(frame * (spriteSheet.Width / 8), 0, spriteSheet.Width / 8, spriteSheet.Height), Color.White, rotation, Vector2.Zero, sc, flip, 1f);
                        }
                    }
                    else
                    {
                        // Standing still draws a fixed slice of the attack sheet starting 2 pixels
                        // in, one column wide.
                        if (masterDirection == 1)
                        {
                            spriteBatch.Draw(attack, position - new Vector2(85, 90), new Rectangle(2, 0, attack.Width / 4, attack.Height), Color.White, rotation, Vector2.Zero, 0.95f, flip, 1f);
                        }
                        else
                        {
                            spriteBatch.Draw(attack, position - new Vector2(60, 90), new Rectangle(2, 0, attack.Width / 4, attack.Height), Color.White, rotation, Vector2.Zero, 0.95f, flip, 1f);
                        }
                    }
                }
                else
                {
                    if (masterDirection == 0)
                    {
                        // In the air, upward speed above 10 pixels per frame uses the rising pose;
                        // anything slower, including falling, uses the second pose.
                        if (velocity.Y < -10)
                        {
                            spriteBatch.Draw(animations, position - new Vector2(60, 40), new Rectangle(300, 0, 190, 200), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                        }
                        else
                        {
                            spriteBatch.Draw(animations, position - new Vector2(60, 40), new Rectangle(490, 0, 200, 200), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                        }
                    }
                    else
                    {
                        if (velocity.Y < -10)
                        {
                            spriteBatch.Draw(animations, position - new Vector2(100, 40), new Rectangle(300, 0, 190, 200), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                        }
                        else
                        {
                            spriteBatch.Draw(animations, position - new Vector2(100, 40), new Rectangle(490, 0, 200, 200), Color.White, 0, Vector2.Zero, sc, flip, 1f);
                        }
                    }
                }
            }
        }
    }
}
