/*
 * Builds a 36-by-14 map with a wall five tiles tall in column 11, rows 7 to 11, three orbs past it
 * on row 11, two signs and one door.
 */
using Microsoft.Xna.Framework;

namespace GALVEVEL
{
    // a wall that only the double jump clears, and the end
    public class Level6 : Level
    {
        public override void populateLevel()
        {
            Load("", "", "", "", "",
                "#..................................#",
                "#..................................#",
                "#..........#.......................#",
                "#..........#.......................#",
                "#..........#.......................#",
                "#..........#.......................#",
                "#..........#.....o.o.o.............#",
                "####################################",
                "####################################");
            Signs.Add(new Sign(new Vector2(5 * 64, 11 * 64), 6));
            Signs.Add(new Sign(new Vector2(27 * 64, 11 * 64), 9));
            // Unlike the other doors, the third vector is written as raw pixels: 384 and 2176 are
            // 6 and 34 tiles of 64.
            Doors.Add(new Door(new Vector2(30 * 64, 12 * 64), 7, new Vector2(384, 2176)));
        }
    }
}
