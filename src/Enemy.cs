/*
 * Walks a guard back and forth over its ground each frame, turning where the collision grid shows
 * a wall ahead or no floor under its leading edge. It kills the player on overlap, and draws a
 * four-frame walk flipped to face its velocity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GALVEVEL
{
    // A guard: patrols its ground, and the player it touches dies.
    public class Enemy
    {
        Game1 game;
        Texture2D spriteSheet;
        float animTimer;

        public bool alive = false;
        public Vector2 position, startPosition;
        public float velocity;   // along X; its sign is the way the guard faces
        public int frame, type;
        public int WIDTH = 64;
        public int HEIGHT = 114;

        public Enemy(Game1 game1)
        {
            this.game = game1;
            spriteSheet = game.Content.Load<Texture2D>("Sprites/enemy");
        }

        public void CustomUpdate(GameTime gameTime)
        {
            animTimer += gameTime.ElapsedGameTime.Milliseconds;
            if (animTimer > 120)
            {
                animTimer = 0;
                frame = (frame + 1) % 4;
            }

            // turn at a wall or at the end of the ground
            float front = velocity > 0 ? position.X + WIDTH - 1 + velocity : position.X + velocity;
            // front is the x of the leading pixel after this step; e.g. X = 100 and velocity 3
            // give 100 + 63 + 3 = 166, column 2.
            int col = (int)front / Game1.TileSize;
            int feetRow = (int)(position.Y + HEIGHT) / Game1.TileSize;
            // The guard turns in place without moving if that column has ground at head height or
            // just above the feet, or none under the feet; front < 0 is tested first, so IsSolid
            // never gets a negative column.
            if (front < 0 || IsSolid((int)position.Y / Game1.TileSize, col) || IsSolid(feetRow - 1, col) || !IsSolid(feetRow, col))
                velocity = -velocity;
            else
                position.X += velocity;

            Rectangle playerRect = new Rectangle((int)game.player.position.X, (int)game.player.position.Y, game.player.WIDTH, game.player.HEIGHT);
            if (playerRect.Intersects(new Rectangle((int)position.X, (int)position.Y, WIDTH, HEIGHT)))
                game.player.Die();
        }

        bool IsSolid(int row, int col)
        {
            int[,] grid = game.CurrentLevel.Grid_Collision;
            // Codes 1 and 10 are ground and ledge; rows outside the grid and columns past its
            // right edge count as empty, so a guard turns at the level's right end.
            return row >= 0 && row < grid.GetLength(0) && col < grid.GetLength(1) && (grid[row, col] == 1 || grid[row, col] == 10);
        }

        public void CustomDraw(SpriteBatch spriteBatch)
        {
            SpriteEffects flip = velocity < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            // frame picks the sprite column and type the row, each cell 64 by 114.
            spriteBatch.Draw(spriteSheet, position, new Rectangle(frame * WIDTH, type * HEIGHT, WIDTH, HEIGHT), Color.White, 0, Vector2.Zero, 1f, flip, 1f);
        }
    }
}
