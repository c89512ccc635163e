using System.Collections.Generic;
using System.Linq;

namespace GALVEVEL
{
    public abstract class Level
    {
        public int[,] Grid_Collision, Grid_BG, Grid_FG;
        public List<Sign> Signs = new List<Sign>();
        public List<Door> Doors = new List<Door>();

        public abstract void populateLevel();

        // One character a 64-px cell, one string a row; a short row is empty at its end.
        // The collision code of a character is its place in this string:
        // . empty, # ground, 2-7 slopes, o orb, c checkpoint, L ledge.
        // Besides: e a guard's spawn, ~ foliage in front of the player.
        const string Codes = ".#234567ocL";

        protected void Load(params string[] map)
        {
            int rows = map.Length, cols = map.Max(row => row.Length);
            Grid_Collision = new int[rows, cols];
            Grid_BG = new int[rows, cols];
            Grid_FG = new int[rows, cols];

            for (int row = 0; row < rows; row++)
                for (int col = 0; col < map[row].Length; col++)
                {
                    char c = map[row][col];
                    if (c == 'e')
                        Grid_Collision[row, col] = 31;
                    else if (c == '~')
                        Grid_FG[row, col] = 21;
                    else
                        Grid_Collision[row, col] = Codes.IndexOf(c);

                    // solid cells show ground
                    if (c == '#' || c == 'L')
                        Grid_BG[row, col] = 11;
                }
        }
    }
}
