/*
 * Tests the grid's rules: clearing a full row for score and level, leaving a row the falling piece
 * is in, splitting a group that has a gap, and a block's damage thresholds.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tetris_n_Slash.Tests
{
    public class GrilleTests
    {
        /// <summary>
        /// The ten cells of row y, which make a full row of the 10-wide grid.
        /// </summary>
        static Point[] Row(int y)
        {
            return Enumerable.Range(0, 10).Select(x => new Point(x, y)).ToArray();
        }

        [Fact]
        public void AFullRowIsRemovedForPointsAndLevelAndTheBlocksAboveComeDown()
        {
            using (TestGame game = new TestGame())
            {
                game.Play();
                // All are placed as one group, and Last is the extra block at (9, 18) above the
                // full row.
                Block above = game.Place(Row(19).Append(new Point(9, 18)).ToArray()).Last();

                game.Step();
                Assert.Equal(100, game.Grille.Points);
                Assert.Equal(1.25f, game.Grille.Level);
                // Columns 0 to 8 of row 19 are empty. Column 9 is skipped because the block above
                // falls into it.
                Assert.Equal(0, Enumerable.Range(0, 9).Count(x => game.Grille.Tableau[x, 19] != null));

                Assert.True(game.StepUntil(() => above.YGrille == 19, 1000));
                Assert.Same(above, game.Grille.Tableau[9, 19]);
                Assert.Null(game.Grille.Tableau[9, 18]);
            }
        }

        [Fact]
        public void ARowIsNotRemovedWhileTheFallingTetrominoIsInIt()
        {
            using (TestGame game = new TestGame())
            {
                game.Play();
                game.Grille.newTetramino(Tetra.I1(), game.Content);
                Block[] tetromino = game.Grille.TetraEnCours.ToArray();
                game.Place(Row(0).Where(p => game.Grille.Tableau[p.X, p.Y] == null).ToArray());

                game.Step();
                Assert.Equal(0, game.Grille.Points);
                // No points and the piece stays put: a row holding the falling tetromino is not
                // cleared.
                Assert.All(tetromino, b => Assert.Same(b, game.Grille.Tableau[b.XGrille, 0]));
            }
        }

        [Fact]
        public void AGroupCutInTwoSplitsIntoTwoGroups()
        {
            using (TestGame game = new TestGame())
            {
                // One group with a gap at column 2: two blocks left of it and two at column 3.
                Block[] blocks = game.Place(new Point(0, 19), new Point(1, 19), new Point(3, 19), new Point(3, 18));

                Agregat[] groups = blocks[0].Agregat.getAgregatsSplit().ToArray();

                Assert.Equal(2, groups.Length);
                Assert.Equal(blocks.Take(2), groups[0].Blocks);
                Assert.Equal(blocks.Skip(2), groups[1].Blocks);
                // Each block now points to the new group that contains it.
                Assert.All(blocks, b => Assert.Contains(b, b.Agregat.Blocks));
            }
        }

        [Fact]
        public void DamageStatesChangeBelowThreeQuartersAndHalfAndAtZero()
        {
            Block block = new Block(Vector2.Zero, Tetra.O());
            var steps = new[]
            {
                (25, Block.BlockDestructionState.Intact), (1, Block.BlockDestructionState.Damaged),
                (24, Block.BlockDestructionState.Damaged), (1, Block.BlockDestructionState.HeavilyDamaged),
                (48, Block.BlockDestructionState.HeavilyDamaged), (1, Block.BlockDestructionState.Destroyed),
            };
            // Damage adds up from 100 PV: 75 is still Intact, 74 and 50 are Damaged, 49 and 1 are
            // HeavilyDamaged, and 0 is Destroyed.
            foreach (var (damage, state) in steps)
            {
                block.SubirDegats(damage);
                Assert.Equal(state, block.Etat);
            }
        }
    }
}
