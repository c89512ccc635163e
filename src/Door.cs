/*
 * Stores a door's own position together with the level number and starting position it leads to.
 */
using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    public class Door
    {
        public Vector2 position;
        public int newLevel;
        public Vector2 newPosition;

        /// <summary>
        /// Parameters arrive as the door position, then the target level, then the target start
        /// position.
        /// </summary>
        public Door(Vector2 pos, int level, Vector2 startPos)
        {
            newLevel = level;
            position = pos;
            newPosition = startPos;
        }
    }
}
