/*
 * Builds a 32-by-14 map with a wall in column 12, rows 9 to 11, capped by an L ledge at row 8 that
 * Load draws as ground, plus a checkpoint, four orbs and one door.
 */
using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    // a wall too high to jump, with a ledge on top
    public class Level2 : Level
    {
        public override void populateLevel()
        {
            Load("", "", "", "", "", "",
                "#..............................#",
                "#..............................#",
                "#...........L..........o.......#",
                "#...........#..................#",
                "#...........#....c.............#",
                "#.....o.o...#..........o.......#",
                "################################",
                "################################");
            Doors.Add(new Door(new Vector2(27 * 64, 12 * 64), 3, new Vector2(128, 10 * 64)));
        }
    }
}
