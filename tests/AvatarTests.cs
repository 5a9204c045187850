/*
 * Drives a started game frame by frame with held keys and checks the ninja and the falling pieces:
 * fall speed, running, jumping and wrapping, the landing penalty, sword hits, the fireball and
 * both pushes. Cells are 33 px, row 19 is the bottom row, and Floor sits 0.1 px above the bottom
 * edge.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tetris_n_Slash.Tests
{
    public class AvatarTests
    {
        [Fact]
        public void SpaceMakesTheTetrominoFallFourTimesFaster()
        {
            using (TestGame game = new TestGame())
            {
                game.Play();
                // Normal speed, measured before any key is held.
                Assert.Equal(750, MsPerRow(game));

                // Space stays held until the next Press, through every step of MsPerRow.
                TestGame.Press(Keys.Space);
                game.Step();
                Assert.True(game.Grille.tetroSpeedUp);
                // 750 / 4 = 187.5, counted in whole 1 ms steps as 188.
                Assert.Equal(188, MsPerRow(game));
            }
        }

        /// <summary>
        /// Waits for a new four-block tetromino and for its first block to change row, so counting
        /// starts on a row boundary. It then steps 1 ms at a time until that block changes row
        /// again.
        /// </summary>
        static int MsPerRow(TestGame game)
        {
            Assert.True(game.StepUntil(() => game.Grille.TetraEnCours.Count == 4, 1100));
            Block block = game.Grille.TetraEnCours[0];
            int row = block.YGrille;
            Assert.True(game.StepUntil(() => block.YGrille != row, 800));
            int ms = 0;
            for (row = block.YGrille; block.YGrille == row; ms++)
            {
                game.Step(1);
            }
            return ms;
        }

        [Fact]
        public void TheNinjaRunsIsStoppedByBlocksJumpsOntoThemAndWrapsAround()
        {
            using (TestGame game = new TestGame())
            {
                Avatar ninja = game.Avatar;
                game.Play();
                game.Place(new Point(2, 19), new Point(3, 19));
                ninja.Position = new Vector2(0, TestGame.Floor);

                TestGame.Press(Keys.D);
                game.Wait(800);
                // The blocks placed above start at x = 66, so running right stops with x between
                // 30 and 51.
                Assert.InRange(ninja.Position.X, 30, 2 * 33 - 15);

                TestGame.Press(Keys.D, Keys.W);
                Assert.True(game.StepUntil(() => ninja.Etat.Nom == "JUMP UP", 50));
                Assert.True(game.StepUntil(() => !ninja.Etat.Nom.StartsWith("JUMP"), 1000));
                // Landed on the blocks: the top of row 19 is 19 * 33 = 627.
                Assert.Equal(19 * 33, ninja.Position.Y);

                TestGame.Press(Keys.A);
                // Running left crosses the left edge and comes back from the right, past column 8,
                // down on the floor.
                Assert.True(game.StepUntil(() => ninja.Position.X > 8 * 33, 2000));
                Assert.Equal(TestGame.Floor, ninja.Position.Y);
            }
        }

        [Fact]
        public void ABlockFallingOnTheNinjaCostsFiftyPoints()
        {
            using (TestGame game = new TestGame())
            {
                game.Play();
                game.Grille.newTetramino(Tetra.I0(), game.Content);
                game.Avatar.Position = new Vector2(game.Grille.TetraEnCours[0].XGrille * 33, TestGame.Floor);

                Assert.True(game.StepUntil(() => game.Grille.Points != 0, 20000));
                Assert.Equal(-50, game.Grille.Points);
            }
        }

        /// <summary>
        /// The tests using this aim at blocks to the right of x = 0, and each caller disposes the
        /// returned game.
        /// </summary>
        static TestGame OnTheFloorFacingRight()
        {
            TestGame game = new TestGame();
            game.Play();
            game.Avatar.Position = new Vector2(0, TestGame.Floor);
            return game;
        }

        // holds the key for two frames, then lets the action run out
        static void Tap(TestGame game, Keys key)
        {
            TestGame.Press(key);
            game.Step();
            game.Step();
            // Releases all keys. The check below shows the action started, and waiting for STANCE
            // lets the next tap start from rest.
            TestGame.Press();
            Assert.NotEqual("STANCE", game.Avatar.Etat.Nom);
            Assert.True(game.StepUntil(() => game.Avatar.Etat.Nom == "STANCE", 1000));
        }

        [Fact]
        public void EachSwordHitTakesFortyPvUntilTheBlockIsDestroyed()
        {
            using (TestGame game = OnTheFloorFacingRight())
            {
                // From 100 PV, one hit leaves 60, which is Damaged, and two leave 20, which is
                // HeavilyDamaged. The third hit clears the cell.
                Block block = game.Place(new Point(1, 19))[0];

                Tap(game, Keys.I);
                Assert.Equal(60, block.PV);
                Assert.Equal(Block.BlockDestructionState.Damaged, block.Etat);

                Tap(game, Keys.I);
                Assert.Equal(Block.BlockDestructionState.HeavilyDamaged, block.Etat);

                Tap(game, Keys.I);
                Assert.Null(game.Grille.Tableau[1, 19]);
            }
        }

        [Fact]
        public void OneFireballAtATimeBurnsTheBlocksInItsRowAndAgainWhenItLeaves()
        {
            using (TestGame game = OnTheFloorFacingRight())
            {
                Block block = game.Place(new Point(6, 19))[0];

                // O stays held for the rest of the test.
                TestGame.Press(Keys.O);
                Assert.True(game.StepUntil(() => Game1.sprites.Count == 1, 1000));
                Assert.IsType<FireBall>(Game1.sprites[0]);
                Sprite fireball = Game1.sprites[0];

                Assert.True(game.StepUntil(() => block.PV < 100, 2000));
                Assert.Equal(49, block.PV);
                // 49 = 100 - 51, and holding O made no second fireball.
                Assert.Same(fireball, Game1.sprites.Single());

                Assert.True(game.StepUntil(() => Game1.sprites.Count == 0, 2000));
                // Leaving burns the row again: 49 - 51 is below zero.
                Assert.Equal(Block.BlockDestructionState.Destroyed, block.Etat);

                TestGame.Press(Keys.O);
                Assert.True(game.StepUntil(() => Game1.sprites.Count == 1, 1000));
            }
        }

        [Fact]
        public void PushSideMovesTheTouchingRowOneCellButNotPastTheEdge()
        {
            using (TestGame game = OnTheFloorFacingRight())
            {
                Block[] row = game.Place(new Point(1, 19), new Point(2, 19));
                Block[] atTheEdge = game.Place(new Point(8, 18), new Point(9, 18), new Point(8, 19), new Point(9, 19));

                Tap(game, Keys.J);
                game.Wait(600);
                Assert.Null(game.Grille.Tableau[1, 19]);
                // Both touching blocks move one column right, in the grid and in pixels (3 * 33 =
                // 99).
                Assert.Equal(new[] { 2, 3 }, row.Select(b => b.XGrille));
                Assert.Same(row[1], game.Grille.Tableau[3, 19]);
                Assert.Equal(3 * 33, row[1].Position.X);

                // Column 7 touches the 2x2 group, which is already against the right edge, so
                // nothing moves.
                game.Avatar.Position = new Vector2(7 * 33 + 3, TestGame.Floor);
                Tap(game, Keys.J);
                game.Wait(600);
                Assert.Equal(new[] { 8, 9, 8, 9 }, atTheEdge.Select(b => b.XGrille));

                // a later push does not hold back a falling block over a cell that the first push left
                game.Place(new Point(5, 19));
                game.Avatar.Position = new Vector2(4 * 33 + 3, TestGame.Floor);
                TestGame.Press(Keys.J);
                Assert.True(game.StepUntil(() => game.Grille.PushedHorizontalMove, 1000));
                // The placed block becomes the only falling block and is kept out of Agregats. It
                // sits above cell (1, 19), which the first push emptied.
                game.Grille.TetraEnCours.ForEach(b => b.Detruire());
                Block falling = game.Place(new Point(1, 18))[0];
                game.Grille.Agregats.Remove(falling.Agregat);
                game.Grille.TetraEnCours.Clear();
                game.Grille.TetraEnCours.Add(falling);
                TestGame.Press(Keys.Space);
                // It must land within 400 ms while the later push's flag is still set.
                Assert.True(game.StepUntil(() => falling.YGrille == 19, 400));
                Assert.True(game.Grille.PushedHorizontalMove);
            }
        }

        [Fact]
        public void PushUnderMovesTheColumnOneCellDownButNotPastTheFloor()
        {
            using (TestGame game = new TestGame())
            {
                game.Play();
                Block[] blocks = game.Place(new Point(0, 17), new Point(0, 18), new Point(1, 18), new Point(1, 19));
                // Feet one pixel above the top of row 17 (561), standing on the column-0 stack.
                game.Avatar.Position = new Vector2(0, 17 * 33 - 1);

                Tap(game, Keys.S);
                game.Wait(600);
                // Only column 0 moves down a row; column 1 keeps its rows.
                Assert.Equal(new[] { 18, 19, 18, 19 }, blocks.Select(b => b.YGrille));
                Assert.Null(game.Grille.Tableau[0, 17]);
                Assert.Same(blocks[1], game.Grille.Tableau[0, 19]);

                // On the column-0 stack again, now a row lower. Its bottom block already rests on
                // row 19, so nothing moves.
                game.Avatar.Position = new Vector2(0, 18 * 33 - 1);
                Tap(game, Keys.S);
                game.Wait(600);
                Assert.Equal(new[] { 18, 19, 18, 19 }, blocks.Select(b => b.YGrille));
            }
        }
    }
}
