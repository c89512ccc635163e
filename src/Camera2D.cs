using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    public class Camera2D
    {
        Game1 game;
        int width, height;

        public Vector2 FinalPosition;   // the world point at the centre of the screen
        public Rectangle ViewArea;      // the world on screen

        public Camera2D(int screenWidth, int screenHeight, Game1 game1)
        {
            width = screenWidth;
            height = screenHeight;
            game = game1;
        }

        // eases towards the target every frame
        public void customUpdate(Vector2 target)
        {
            Snap(Vector2.Lerp(FinalPosition, target, 0.1f));
        }

        // takes over from customUpdate, moving by amount (1 = all the way) towards the target
        public void Override(Vector2 target, float amount)
        {
            Snap(Vector2.Lerp(FinalPosition, target, amount));
        }

        public void Snap(Vector2 target)
        {
            // keep the view inside the level
            FinalPosition.X = MathHelper.Clamp(target.X, width / 2, game.CurrentLevel.Grid_Collision.GetLength(1) * Game1.TileSize - width / 2);
            FinalPosition.Y = MathHelper.Clamp(target.Y, height / 2, game.CurrentLevel.Grid_Collision.GetLength(0) * Game1.TileSize - height / 2);

            // one tile larger, so that the tiles cut by the right and bottom edges are drawn too
            ViewArea = new Rectangle((int)FinalPosition.X - width / 2, (int)FinalPosition.Y - height / 2,
                width + Game1.TileSize, height + Game1.TileSize);
        }

        public Matrix getTransformation()
        {
            return Matrix.CreateTranslation(width / 2 - (int)FinalPosition.X, height / 2 - (int)FinalPosition.Y, 0);
        }
    }
}
