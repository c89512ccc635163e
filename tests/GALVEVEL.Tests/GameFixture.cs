using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALVEVEL.Tests
{
    // One real Game1, started as Program starts it, on the one thread that owns its window and GL context.
    public sealed class GameFixture : IDisposable
    {
        public Game1 game;
        public string firstState;
        public Level firstLevel;
        public Vector2 firstPosition;
        public int titleFrames;
        /// <summary>
        /// Actions queued here run one at a time, in the order they were added, on the game's
        /// thread.
        /// </summary>
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        /// <summary>
        /// Builds the game on that thread and runs it past the title. It keeps the first frame's
        /// state for the start test.
        /// </summary>
        public GameFixture()
        {
            // A background thread, so it never keeps the test process alive.
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            Run(() =>
            {
                game = new Game1();
                game.InactiveSleepTime = TimeSpan.Zero;  // the window is never shown
                game.RunOneFrame();
                firstState = game.gamestate;
                firstLevel = game.CurrentLevel;
                firstPosition = game.player.position;
                // The cap of 1000 frames keeps a title that never ends from hanging every test.
                while (game.gamestate != "playing" && titleFrames < 1000)
                {
                    Step();
                    titleFrames++;
                }
            });
        }

        // runs a test's body on the game's thread
        public void Run(Action action)
        {
            // A failure is caught on the game thread and rethrown on the caller's thread with its
            // original stack trace.
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        // frames of the game loop, Update then Draw, one fixed step each
        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                // Reset so that each Tick sees one fixed step, whatever wall time has passed.
                game.ResetElapsedTime();
                game.Tick();
            }
        }

        // the keys down on the real keyboard, as SDL's events set them
        public static List<Keys> KeysDown =>
            (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        // the time of one fixed step
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        // one Player update with these keys down, and those of the last call the frame before
        public void Press(params Keys[] keys) => Press(0, keys);

        // the same, with these pad buttons just pressed
        public void Press(Buttons buttons, params Keys[] keys)
        {
            // The last keys become the previous state, so a key counts as just pressed only if the
            // previous call lacked it.
            game.pkbs = game.kbs;
            game.kbs = new KeyboardState(keys);
            game.player.CustomUpdate(Frame, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons), default);
        }

        public void Dispose()
        {
            // Disposed on the thread that created it.
            Run(() => game.Dispose());
        }
    }
}
