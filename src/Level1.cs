/*
 * Builds a 36-by-38 map whose last eight rows hold the walls, a hill of slopes and ground, and
 * orbs, then adds three signs and one door placed in pixels as multiples of 64.
 */
using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    // the edge of the woods: signs, orbs and a hill
    public class Level1 : Level
    {
        public override void populateLevel()
        {
            Load("", "", "", "", "", "", "", "", "", "",
                "", "", "", "", "", "", "", "", "", "",
                "", "", "", "", "", "", "", "", "", "",
                "#..................................#",
                "#..................................#",
                "#...............o.o................#",
                "#..................................#",
                "#..................................#",
                "#.~~.......o.o.o.....23##67........#",
                "####################################",
                "####################################");
            Signs.Add(new Sign(new Vector2(8 * 64, 35 * 64), 1));
            Signs.Add(new Sign(new Vector2(10 * 64, 35 * 64), 7));
            Signs.Add(new Sign(new Vector2(29 * 64, 35 * 64), 2));
            // Its y, 36*64, is the top of the first ground row; the signs' 35*64 is the top of the
            // row above it.
            Doors.Add(new Door(new Vector2(31 * 64, 36 * 64), 2, new Vector2(128, 10 * 64)));
        }
    }
}
