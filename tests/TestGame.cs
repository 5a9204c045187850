using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tetris_n_Slash.Tests
{
    // Game1 started as Program.Main starts it (one frame: Initialize, LoadContent, Update, Draw),
    // with frames of a chosen length, held keys, and the fields that a click on Play sets.
    class TestGame : Game1
    {
        /// <summary>
        /// 20 * 33 = 660, less 0.1 gives 659.9.
        /// </summary>
        public const float Floor = 20 * 33 - 0.1f;

        public TestGame()
        {
            // Keyboard state is static, so this clears keys left by an earlier test.
            Press();
            RunOneFrame();
        }

        /// <summary>
        /// These must match private field names of Game1. A rename makes Field return null.
        /// </summary>
        public Grille Grille { get { return (Grille)Field("grille").GetValue(this); } }
        public Avatar Avatar { get { return (Avatar)Field("avatar").GetValue(this); } }
        public List<int> Scores { get { return (List<int>)Field("scores").GetValue(this); } }

        // a click on Play: the constructor has already made the new grid and ninja
        public void Play()
        {
            Field("playing").SetValue(this, true);
        }

        public void Step(int ms = 16)
        {
            // Only the elapsed time is set; the total time stays zero.
            Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
        }

        public void Wait(int ms)
        {
            StepUntil(() => false, ms);
        }

        public bool StepUntil(Func<bool> done, int maxMs)
        {
            // Done is checked before each 16 ms step. A limit of 1100 allows at most 69 steps.
            for (int t = 0; t < maxMs && !done(); t += 16)
            {
                Step();
            }
            return done();
        }

        // the keys held from now on, read by Keyboard.GetState() as SDL's key events would set them
        public static void Press(params Keys[] keys)
        {
            // Reflection on MonoGame's non-public Keyboard.SetKeys.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        // resting blocks of one group, at the given cells, as Grille.newTetramino makes them
        public Block[] Place(params Point[] cells)
        {
            Tetra tetra = Tetra.O();
            // Tetra.O supplies the name, texture and group kind; the shape is ignored.
            Agregat agregat = new Agregat(tetra.Nom);
            Block[] blocks = new Block[cells.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                blocks[i] = new Block(cells[i].ToVector2() * Grille.Nbpx, tetra, Grille.Nbpx, Grille.Nbpx, agregat);
                blocks[i].LoadContent(Content, tetra.Chemin);
                agregat.Add(blocks[i]);
                // These blocks are not in TetraEnCours, so they rest rather than fall.
                Grille.Tableau[cells[i].X, cells[i].Y] = blocks[i];
            }
            Grille.Agregats.Add(agregat);
            return blocks;
        }

        static FieldInfo Field(string name)
        {
            // The lookup is on Game1, because private fields of a base class are not found through
            // the derived type.
            return typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }
    }
}
