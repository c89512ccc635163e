/*
 * Checks the game by playing it: each test body runs on the game's thread through fixture.Run and
 * sets up the state it needs. It then drives the player with fixture.Press, one Player update with
 * the given keys or pad buttons, or runs whole loop frames with fixture.Step, and asserts on
 * positions, velocities, counters, grid cells and game state. Play loads a fresh level with keys,
 * fade and dialogue cleared, so tests need not depend on one another although they share one Game1
 * and run one at a time. Tap goes through the real keyboard list for input that only the full loop
 * sees.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GALVEVEL.Tests
{
    public class GameTests : IClassFixture<GameFixture>
    {
        readonly GameFixture fixture;
        Game1 game => fixture.game;
        Player player => fixture.game.player;

        public GameTests(GameFixture gameFixture)
        {
            fixture = gameFixture;
        }

        // level T playing, the player put at position (its top-left) with no keys down, then landed
        void Play<T>(Vector2 position) where T : Level, new()
        {
            // A key left in the static list by Tap or by a failing test would stay down in every
            // later Step; fade and dialogue are reset so nothing from an earlier test carries
            // over.
            GameFixture.KeysDown.Clear();
            game.gamestate = "playing";
            game.fadeOut = false;
            game.fadeAlpha = 0;
            game.DLines.Clear();
            game.ChangeLevel<T>(position - new Vector2(16, 0));
            // Set after ChangeLevel, so it is exactly position whatever ChangeLevel chose; respawn
            // tests compare against it. The 30 idle updates of 16 ms then let the player fall onto
            // the ground below and land.
            player.startPosition = position;
            for (int i = 0; i < 30; i++)
                fixture.Press();
        }

        // a key pressed and released on the real keyboard, read by Game1.Update
        void Tap(Keys key)
        {
            // Each Step runs Update then Draw, so one frame sees the key down and the next sees it
            // up, a press then a release rather than a held key.
            GameFixture.KeysDown.Add(key);
            fixture.Step();
            GameFixture.KeysDown.Remove(key);
            fixture.Step();
        }

        [Fact]
        public void Start_shows_the_title_then_Level1_with_the_player_on_its_ground() => fixture.Run(() =>
        {
            Assert.Equal("title", fixture.firstState);
            Assert.IsType<Level1>(fixture.firstLevel);
            // Recorded by the fixture after its first frame; titleFrames counts the frames before
            // the title turned to play, and 1000 would mean the fixture's loop gave up, which the
            // bound of 999 rejects.
            Assert.Equal(new Vector2(400, 2176), fixture.firstPosition);
            Assert.InRange(fixture.titleFrames, 400, 999);   // then it plays

            Play<Level1>(new Vector2(400, 2176));
            Assert.True(player.onGround);
            // Feet on the top of row 36: 36 * 64 = 2304.
            Assert.Equal(36 * 64, player.position.Y + player.HEIGHT);
        });

        [Fact]
        public void The_player_runs_with_Right_and_jumps_with_Z_from_the_ground_or_once_with_the_double_jump() => fixture.Run(() =>
        {
            Play<Level1>(new Vector2(16 * 64, 2176));   // past the signs
            player.hasDoubleJump = false;
            float x = player.position.X;
            for (int i = 0; i < 20; i++)
                fixture.Press(Keys.Right);
            // Twenty updates holding Right must bring the speed to 6 and move the player over 60
            // px.
            Assert.Equal(6, player.velocity.X);
            Assert.True(player.position.X > x + 60);

            fixture.Press(Keys.Z);
            Assert.Equal(-22, player.velocity.Y);
            fixture.Press();
            fixture.Press(Keys.Z);
            // Gravity adds 0.5 an update, so after the jump at -22 and one idle update the speed
            // is -21.5; a jump here would leave it at -21.5, as the double jump shows, so a value
            // above that means no jump happened.
            Assert.True(player.velocity.Y > -21.5f);   // no jump in the air
            fixture.Press(Buttons.A);
            Assert.True(player.velocity.Y > -21.5f);   // nor with the pad

            player.hasDoubleJump = true;
            fixture.Press();
            // The idle Press between makes this Z a fresh press, since Press keeps the previous
            // call's keys as last frame's; two Z calls in a row would read as a held key.
            fixture.Press(Keys.Z);
            Assert.Equal(-22 + 0.5f, player.velocity.Y);   // jumps again, gravity already on it
            fixture.Press();
            fixture.Press(Keys.Z);
            Assert.True(player.velocity.Y > -21.5f);   // only once
        });

        // the player dropped onto the first cell of a slope code in level T, where its foot meets the slope's middle
        void StandsOnSlope<T>(int code, int depth) where T : Level, new()
        {
            Play<T>(new Vector2(128, 0));
            // Cast flattens the 2D grid row by row, so the first index holding code splits into
            // row = cell / cols and col = cell % cols; e.g. with 40 columns, index 85 is row 2,
            // column 5.
            int[] cells = game.CurrentLevel.Grid_Collision.Cast<int>().ToArray();
            int cols = game.CurrentLevel.Grid_Collision.GetLength(1);
            int cell = Array.IndexOf(cells, code);
            int row = cell / cols, col = cell % cols;
            // 2 to 4 carry the player's right foot, 5 to 7 its left
            player.position = new Vector2(code <= 4 ? col * 64 + 32 - player.WIDTH : col * 64 + 32, row * 64 - 200);
            for (int i = 0; i < 30; i++)
                fixture.Press();
            Assert.True(player.onGround);
            Assert.Equal(row * 64 + depth, player.position.Y + player.HEIGHT);
        }

        // the player run right from column fromCol for a while: it must be past column pastCol, having climbed height
        void RunsOverTheHill<T>(int fromCol, int groundRow, int pastCol, int height) where T : Level, new()
        {
            // Starting two rows above groundRow, Play's idle updates land the player; top then
            // tracks the highest point the feet reach, the smallest Y, over 110 updates running
            // right.
            Play<T>(new Vector2(fromCol * 64, (groundRow - 2) * 64));
            float feet = player.position.Y + player.HEIGHT, top = feet;
            for (int i = 0; i < 110; i++)
            {
                fixture.Press(Keys.Right);
                top = Math.Min(top, player.position.Y + player.HEIGHT);
            }
            Assert.True(player.position.X > pastCol * 64);
            // The climb must be height px, allowing up to 2 more, e.g. feet 64 to 66 px higher for
            // one tile of gentle slope.
            Assert.InRange(top, feet - height - 2, feet - height);   // up on the hilltop
        }

        [Fact]
        public void The_player_runs_over_the_hills_and_stands_on_each_slope_at_its_height() => fixture.Run(() =>
        {
            RunsOverTheHill<Level1>(19, 36, 27, 64);    // gentle slopes
            RunsOverTheHill<Level3>(5, 12, 13, 128);    // steep slopes, up to the step at column 14

            StandsOnSlope<Level1>(2, 48);   // gentle rise, lower half
            StandsOnSlope<Level1>(3, 16);   // gentle rise, upper half
            StandsOnSlope<Level3>(4, 32);   // steep rise
            StandsOnSlope<Level3>(5, 32);   // steep fall
            StandsOnSlope<Level1>(6, 16);   // gentle fall, upper half
            StandsOnSlope<Level1>(7, 48);   // gentle fall, lower half
        });

        [Fact]
        public void Falling_off_the_map_puts_the_player_back_at_the_respawn_point() => fixture.Run(() =>
        {
            Play<Level4>(new Vector2(128, 640));
            player.position = new Vector2(11 * 64, 640);   // over the pit
            // The loop ends as soon as the player is back at startPosition, (128, 640) from Play,
            // so the test fails if no respawn comes within 100 updates.
            for (int i = 0; i < 100 && player.position != player.startPosition; i++)
                fixture.Press();
            Assert.Equal(new Vector2(128, 640), player.position);
        });

        [Fact]
        public void The_dash_moves_the_player_only_once_unlocked() => fixture.Run(() =>
        {
            Play<Level5>(new Vector2(128, 640));
            // Facing right and settled by 40 idle updates, the player is tried with X on the
            // keyboard and Y on the pad while the dash is locked; neither may move it.
            player.masterDirection = 1;
            player.hasDash = false;
            for (int i = 0; i < 40; i++)
                fixture.Press();
            float x = player.position.X;
            fixture.Press(Keys.X);
            fixture.Press(Buttons.Y);
            for (int i = 0; i < 20; i++)
                fixture.Press();
            Assert.Equal(x, player.position.X);

            player.hasDash = true;
            fixture.Press(Keys.X);
            for (int i = 0; i < 20; i++)
                fixture.Press();
            // Once unlocked, one X press must carry the player exactly 15 * 22 = 330 px within the
            // 20 idle updates that follow.
            Assert.Equal(x + 15 * 22, player.position.X);
        });

        [Fact]
        public void Touching_an_orb_counts_it_and_clears_its_cell() => fixture.Run(() =>
        {
            Play<Level1>(new Vector2(10 * 64, 2176));
            int orbsBefore = player.orbs;
            for (int i = 0; i < 20; i++)
                fixture.Press(Keys.Right);
            Assert.Equal(orbsBefore + 1, player.orbs);
            // Running right from column 10 must reach the orb at row 35, column 11; its cell must
            // then hold 0, the empty code.
            Assert.Equal(0, game.CurrentLevel.Grid_Collision[35, 11]);
        });

        [Fact]
        public void A_checkpoint_moves_the_respawn_point_where_the_player_stands_on_the_ground() => fixture.Run(() =>
        {
            Play<Level4>(new Vector2(128, 640));
            // The run stops as soon as the respawn point leaves X = 128; the checkpoint must set
            // it to (384, 640), column 6 and row 10.
            for (int i = 0; i < 60 && player.startPosition.X == 128; i++)
                fixture.Press(Keys.Right);
            Assert.Equal(new Vector2(6 * 64, 10 * 64), player.startPosition);

            player.Die();
            for (int i = 0; i < 30; i++)
                fixture.Press();
            Assert.True(player.onGround);
            // After dying, the player must respawn there and land with feet on the top of row 12,
            // at 768.
            Assert.Equal(12 * 64, player.position.Y + player.HEIGHT);
        });

        [Fact]
        public void Z_at_a_sign_opens_its_text_then_Z_shows_the_whole_line_and_Z_closes_it() => fixture.Run(() =>
        {
            Play<Level1>(new Vector2(8 * 64 + 10, 2176));
            fixture.Press(Keys.Z);
            // Beside the first sign, one Z must open exactly one dialogue line, starting with the
            // sign's opening words.
            Assert.StartsWith("Your village has been slaughtered", Assert.Single(game.DLines).line);
            Assert.NotEqual(-22, player.velocity.Y);   // no jump at a sign

            fixture.Step(20);   // the box fades in, the line starts typing
            // Tap, not Press, so Game1.Update sees the key: the first tap must complete the line,
            // leaving it open, and the second must close it.
            Tap(Keys.Z);
            Assert.Single(game.DLines);
            Tap(Keys.Z);
            Assert.Empty(game.DLines);
        });

        [Fact]
        public void Doors_lead_through_the_six_levels_to_the_win_screen_and_back_to_the_title() => fixture.Run(() =>
        {
            Play<Level1>(new Vector2(400, 2176));
            // Both powers are cleared first, so the checks after each door show the dash is on
            // from Level5 and the double jump from Level6.
            player.hasDash = player.hasDoubleJump = false;
            for (int next = 2; next <= 7; next++)
            {
                Door door = Assert.Single(game.CurrentLevel.Doors);
                Assert.Equal(next, door.newLevel);
                // Placed 100 px right of and 140 px above the door's position, one update must
                // start the fade out; up to 60 frames then let it finish, and startPosition must
                // be the door's newPosition.
                player.position = door.position + new Vector2(100, -140);
                fixture.Press();
                Assert.True(game.fadeOut);
                for (int i = 0; i < 60 && game.fadeOut; i++)
                    fixture.Step();
                Assert.Equal(door.newPosition, player.startPosition);
                // The seventh door leads to the win screen rather than a Level class, so the level
                // checks stop here.
                if (next == 7)
                    break;

                Assert.Equal("Level" + next, game.CurrentLevel.GetType().Name);
                Assert.Equal(next >= 5, player.hasDash);
                Assert.Equal(next >= 6, player.hasDoubleJump);
                fixture.Step(40);   // fades in; the player lands outside the doors
                Assert.True(player.onGround);
                Assert.False(game.fadeOut);
            }
            Assert.Equal("win", game.gamestate);
            // The win screen must return to the title within 300 frames, with Level1 loaded again.
            for (int i = 0; i < 300 && game.gamestate == "win"; i++)
                fixture.Step();
            Assert.Equal("title", game.gamestate);
            Assert.IsType<Level1>(game.CurrentLevel);
        });

        [Fact]
        public void A_guard_that_touches_the_player_sends_it_back_to_the_respawn_point() => fixture.Run(() =>
        {
            Play<Level3>(new Vector2(128, 640));
            Enemy guard = game.enemies[0];
            Assert.True(guard.alive);
            // At 20 px right and 16 px up from the guard, the player's rectangle overlaps the
            // guard's, so one guard update must kill it and send it back to (128, 640).
            player.position = guard.position + new Vector2(20, -16);
            guard.CustomUpdate(GameFixture.Frame);
            Assert.Equal(new Vector2(128, 640), player.position);
        });

        [Theory]
        [InlineData(3, false)]   // facing away: from behind
        [InlineData(-3, true)]   // facing the player
        public void An_attack_kills_a_guard_only_from_behind(float guardVelocity, bool survives) => fixture.Run(() =>
        {
            Play<Level3>(new Vector2(128, 640));
            Enemy guard = game.enemies[0];
            // The sign of velocity is the way the guard faces: 3 faces right, away from the player
            // 60 px to its left with masterDirection 1, and -3 faces it. C is pressed once and 30
            // idle updates let the attack finish.
            guard.velocity = guardVelocity;
            player.position.X = guard.position.X - 60;
            player.masterDirection = 1;
            fixture.Press(Keys.C);
            for (int i = 0; i < 30; i++)
                fixture.Press();
            Assert.Equal(survives, guard.alive);
        });

        [Fact]
        public void A_guard_turns_at_a_wall_and_at_the_end_of_its_ground() => fixture.Run(() =>
        {
            Play<Level3>(new Vector2(128, 640));
            Enemy guard = game.enemies[0];
            // Moving left 3 px an update, X goes from 964 to 961; the next front, 958, lies in
            // column 14, the step, so the guard turns in place and stays at or right of 960.
            guard.position.X = 15 * 64 + 4;   // walking left to the step at column 14
            guard.velocity = -3;
            for (int i = 0; i < 10; i++)
                guard.CustomUpdate(GameFixture.Frame);
            Assert.True(guard.velocity > 0);
            Assert.True(guard.position.X >= 15 * 64);

            Play<Level4>(new Vector2(128, 640));
            guard = game.enemies[0];
            // The guard moves only while its new rightmost pixel, X + 63 + 3, stays left of 640,
            // column 10; from X = 506 it steps 23 times to 575, then front 641 finds no ground and
            // it turns with its right side at 639.
            guard.position = new Vector2(9 * 64 - 70, 11 * 64 - 50);   // walking right to the pit at column 10
            guard.velocity = 3;
            for (int i = 0; i < 40; i++)
                guard.CustomUpdate(GameFixture.Frame);
            Assert.True(guard.velocity < 0);
            Assert.True(guard.position.X + guard.WIDTH <= 10 * 64);
        });

        [Fact]
        public void The_player_hangs_from_a_ledge_then_Z_jumps_off_it_and_X_drops() => fixture.Run(() =>
        {
            foreach (Keys key in new[] { Keys.Z, Keys.X })
            {
                Play<Level2>(new Vector2(128, 640));
                // Beside the ledge on column 12, moving right at 6 and facing right, the player
                // must hang with its top at 8 * 64 = 512 after one update holding Right and ten
                // idle ones.
                player.position = new Vector2(12 * 64 - 32, 8 * 64 - 8);   // rising beside the ledge on column 12
                player.velocity = new Vector2(6, 0);
                player.masterDirection = 1;
                fixture.Press(Keys.Right);
                for (int i = 0; i < 10; i++)
                    fixture.Press();
                Assert.Equal(8 * 64, player.position.Y);   // hangs

                fixture.Press(key);
                // From the hang, Z must give the jump speed -22 and X a push of -2 in X, away from
                // the wall; either way the next update must leave the hang height.
                if (key == Keys.Z)
                    Assert.Equal(-22, player.velocity.Y);
                else
                    Assert.Equal(-2, player.velocity.X);
                fixture.Press();
                Assert.NotEqual(8 * 64, player.position.Y);
            }

            player.position = new Vector2(13 * 64, 8 * 64 + 20);   // rising beside the ledge, on its right
            player.velocity = new Vector2(-6, -10);
            fixture.Press(Keys.Right);   // turning right while still moving left into the wall
            // Moving left and up into the ledge's right side, the update with Right held must
            // still leave X at 13 * 64 = 832.
            Assert.Equal(13 * 64, player.position.X);
        });

        [Fact]
        public void P_pauses_and_resumes() => fixture.Run(() =>
        {
            Play<Level1>(new Vector2(400, 2176));
            // Tap, not Press, because Press only updates the player; five frames of the full loop
            // with the player lifted into the air must leave its position unchanged while paused.
            Tap(Keys.P);
            Assert.Equal("pause", game.gamestate);
            player.position.Y -= 50;   // in the air, yet paused
            Vector2 at = player.position;
            fixture.Step(5);
            Assert.Equal(at, player.position);
            Tap(Keys.P);
            Assert.Equal("playing", game.gamestate);
        });
    }
}
