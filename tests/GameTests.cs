/*
 * Checks the game's life cycle: reading saved scores at start, tetrominoes falling and locking,
 * saving the score at game over, and quitting on Escape. The score tests write Content/scores.txt
 * before building the game, because the constructor's first frame loads it.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tetris_n_Slash.Tests
{
    public class GameTests
    {
        const string ScoresFile = "Content/scores.txt";

        [Fact]
        public void StartLoadsTheContentAndListsTheSavedScoresBestFirst()
        {
            File.WriteAllLines(ScoresFile, new[] { "30", "500", "-50" });

            using (TestGame game = new TestGame())
            {
                Assert.Equal(new[] { 500, 30, -50 }, game.Scores);
                Assert.Equal(1f, game.Grille.Level);
                Assert.Equal(0, game.Grille.Points);
            }
        }

        [Fact]
        public void PlayDropsTetrominoesOneRowAtATimeUntilTheyLock()
        {
            using (TestGame game = new TestGame())
            {
                Grille grille = game.Grille;
                game.Play();

                // A new four-block tetromino appears within 1100 ms, and each block is stored in
                // the grid at its own cell.
                Assert.True(game.StepUntil(() => grille.TetraEnCours.Count == 4, 1100));
                Block[] tetromino = grille.TetraEnCours.ToArray();
                int[] rows = tetromino.Select(b => b.YGrille).ToArray();
                Assert.All(tetromino, b => Assert.Same(b, grille.Tableau[b.XGrille, b.YGrille]));

                Assert.True(game.StepUntil(() => tetromino[0].YGrille != rows[0], 800));
                // All four blocks drop exactly one row together.
                Assert.Equal(rows.Select(y => y + 1), tetromino.Select(b => b.YGrille));

                // Once the piece locks, its lowest block is on the bottom row and its group joins
                // Agregats.
                Assert.True(game.StepUntil(() => grille.TetraEnCours.Count == 0, 20000));
                Assert.Equal(Grille.NbLignes - 1, tetromino.Max(b => b.YGrille));
                Assert.Contains(tetromino[0].Agregat, grille.Agregats);

                // A new, distinct tetromino follows without game over.
                Assert.True(game.StepUntil(() => grille.TetraEnCours.Count == 4, 1100));
                Assert.DoesNotContain(grille.TetraEnCours[0], tetromino);
                Assert.False(grille.GameOver);
            }
        }

        [Fact]
        public void GameOverSavesTheScoreAndTheNextStartListsIt()
        {
            File.WriteAllLines(ScoresFile, new[] { "300", "-100" });

            using (TestGame game = new TestGame())
            {
                game.Play();
                // This is the score to save, between the two already on file.
                game.Grille.Points = 200;
                // at most two flat I pieces fit side by side in ten columns: the third finds its cells taken
                for (int i = 0; i < 3; i++)
                {
                    game.Grille.newTetramino(Tetra.I1(), game.Content);
                }
                Assert.True(game.Grille.GameOver);
                // One update after GameOver is set writes the score, and the next game then reads
                // it back in order.
                game.Step();
            }

            using (TestGame next = new TestGame())
            {
                Assert.Equal(new[] { 300, 200, -100 }, next.Scores);
            }
        }

        [Fact]
        public void EscapeQuits()
        {
            using (TestGame game = new TestGame())
            {
                bool exiting = false;
                game.Exiting += (sender, args) => exiting = true;

                TestGame.Press(Keys.Escape);
                // One full frame is enough for the held Escape to raise Exiting.
                game.RunOneFrame();

                Assert.True(exiting);
            }
        }
    }
}
