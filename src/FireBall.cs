/*
 * Moves a projectile horizontally across the block grid, hurting the grid blocks it passes through
 * and animating from a sprite sheet. The constructor sizes it from the Etat frame tables and loads
 * its texture. Each Update first moves it through Sprite.Update, then scans the grid cells it
 * covers, advances the animation and recomputes Width and Height. Update returns true once the
 * ball leaves the grid sideways, after hitting every block it touched a second time. Draw picks
 * the sheet frame and mirrors it when travelling left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Tetris_n_Slash
{
    class FireBall : Sprite
    {
        private Etat _etat;
        private string _nomSprite;
        private int _force;
        private int _tailleSpriteX;
        private int _tailleSpriteY;

        /// <summary>
        /// Blocks already hit by this ball. The Contains check in Update stops a block being hit
        /// twice in flight, and the exit branch walks this list again.
        /// </summary>
        private List<Block> blocksToDelete;
        
        public FireBall(string nomSprite, int force, Vector2 pos, Vector2 direction, int tailleSpriteX, int tailleSpriteY, float coeffDraw)
        {
            _nomSprite = nomSprite;
            _force = force;
            _etat = Etat.FireBall();
            _tailleSpriteX = tailleSpriteX;
            _tailleSpriteY = tailleSpriteY;

            NumSprite = 0;
            ElapsedTime = 0;
            CoeffDraw = coeffDraw;

            blocksToDelete = new List<Block>();

            // Width comes from the current frame's width and Height from the single row height,
            // both scaled by CoeffDraw.
            if(NumSprite < _etat.TailleX.Length)
                Width = (int)(_etat.TailleX[NumSprite]*CoeffDraw);
            Height = (int)(_etat.TailleY*CoeffDraw);

            Position = pos;
            Direction = direction;
            // Speed is multiplied component-wise by Direction in Sprite.Update, so only
            // Direction.X moves the ball, at 0.2 px per millisecond per unit.
            Speed = new Vector2(0.2f, 0);

            LoadContent(Game1.ContentStatic);
        }

        public bool Update(GameTime gameTime)
        {
            base.Update(gameTime);

            bool explosion = false;

            // The right bound is NbCols*(Nbpx+1), which sits NbCols pixels past the grid's right
            // edge.
            if(Position.X > Grille.NbCols*(Grille.Nbpx+1) || Position.X < 0) {
                foreach(Block block in blocksToDelete) {
                    block.SubirDegats(51);
                }
                explosion = true;
            } else {
            
                int col = (int)(Position.X / Grille.Nbpx);
                // Position.Y is the ball's bottom edge. minLine is the row holding that edge and
                // maxLine the row holding its top (Y - Height), so the loop walks rows from top to
                // bottom. With Nbpx 30, Y 95 and Height 40, minLine is ceil(3.17)-1 = 3 and
                // maxLine is ceil(1.83) = 2.
                int minLine = (int)Math.Ceiling(Position.Y / Grille.Nbpx) - 1;
                int maxLine = (int)Math.Ceiling((Position.Y - Height) / Grille.Nbpx);
                                
                for (int line = maxLine; line <= minLine; line++)
                {
                    // col and line can fall outside the grid near its edges, so the bounds are
                    // checked before Tableau is indexed.
                    if (col >= 0 && col < Grille.NbCols &&
                    line >= 0 && line < Grille.NbLignes && 
                    Grille.Instance.Tableau[col, line] != null &&
                    !blocksToDelete.Contains(Grille.Instance.Tableau[col, line]))
                    {
                        blocksToDelete.Add(Grille.Instance.Tableau[col, line]);
                        Grille.Instance.Tableau[col, line].SubirDegats(51);
                    }
                }
            }

            ElapsedTime += gameTime.ElapsedGameTime.Milliseconds;

            // Frames 0 to 2 advance after more than 100 ms each. Later frames advance after more
            // than 200 ms and step back three from the last frame. With six frames that plays
            // 0,1,2,3,4,5, then 2,3,4,5 in a loop.
            if (NumSprite < 3 )
            {
                if (ElapsedTime > 100)
                {
                    ElapsedTime = 0;
                    if(NumSprite < _etat.PosX.Count() - 1)
                        NumSprite += 1;
                }
            } 
            else
            {
                if (ElapsedTime > 200)
                {
                    ElapsedTime = 0;
                    if (NumSprite < _etat.PosX.Count() - 1)
                        NumSprite += 1;
                    else
                        NumSprite -= 3; // Retour à la position d'avant
                }
            }

            if(NumSprite < _etat.TailleX.Length)
                Width = (int)(_etat.TailleX[NumSprite]*CoeffDraw);
            Height = (int)(_etat.TailleY*CoeffDraw);

            return explosion;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Si Direction.X < 0 on regarde à gauche
            if (Direction.X >= 0)
            { 
                // Position.Y is the ball's bottom. The frame is drawn TailleY scaled pixels above
                // it, moved by the per-frame DiffPos offsets and the grid's vertical shift.
                spriteBatch.Draw(Texture, new Rectangle((int)Position.X + (int)(_etat.DiffPosX[NumSprite] * CoeffDraw), (int)Position.Y + (int)((_etat.DiffPosY[NumSprite] - _etat.TailleY) * CoeffDraw + Grille.YStartShift), Width, Height),
                new Rectangle(_etat.PosX[NumSprite], _etat.PosY, _etat.TailleX[NumSprite], _etat.TailleY), Color.White);
            }
            else
            {
                // ajout is the scaled width of frame 0. The mirrored frame's right edge sits at
                // Position.X plus ajout, so frames wider than frame 0 extend to the left.
                int ajout = (int)(_etat.TailleX[0]*CoeffDraw);
                
                spriteBatch.Draw(Texture, new Rectangle((int)Position.X - Width + ajout + (int)(_etat.DiffPosX[NumSprite] * CoeffDraw), (int)Position.Y + (int)((_etat.DiffPosY[NumSprite] - _etat.TailleY) * CoeffDraw + Grille.YStartShift), Width, Height),
                    new Rectangle(_etat.PosX[NumSprite], _etat.PosY, _etat.TailleX[NumSprite], _etat.TailleY), Color.White, 0, new Vector2(0, 0), SpriteEffects.FlipHorizontally, 0);
            }
        }
        public virtual void LoadContent(ContentManager content)
        {
            // The constructor calls this with Game1.ContentStatic.
            Texture = content.Load<Texture2D>(_nomSprite);
        }
    }
}
