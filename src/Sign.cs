/*
 * Pairs a world position in pixels with a number, both stored unchanged.
 */
using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    public class Sign
    {
        public Vector2 position;
        public int num;

        public Sign(Vector2 pos, int number)
        {
            position = pos;
            num = number;
        }
    }
}
