/*
 * Builds a 40-by-14 map whose two ground rows break at columns 12 to 18, a 448-pixel gap open to
 * the bottom of the grid, with a checkpoint at column 9 before it, orbs at columns 15 and 27, one
 * sign, and a door at column 34 beyond it.
 */
using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    // a gap too wide to jump: the dash crosses it
    public class Level5 : Level
    {
        public override void populateLevel()
        {
            Load("", "", "", "", "", "",
                "#......................................#",
                "#......................................#",
                "#......................................#",
                "#..............o.......................#",
                "#........c.............................#",
                "#..........................o...........#",
                "############.......#####################",
                "############.......#####################");
            Signs.Add(new Sign(new Vector2(5 * 64, 11 * 64), 5));
            Doors.Add(new Door(new Vector2(34 * 64, 12 * 64), 6, new Vector2(128, 10 * 64)));
        }
    }
}
