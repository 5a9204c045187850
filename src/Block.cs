/*
 * A grid cell sprite that carries hit points, grid column and row, and a back-reference to the
 * Agregat holding it. SubirDegats lowers PV and moves Etat through damage thresholds, and Draw
 * overlays a crack texture chosen from Etat. The Move methods either shift only the pixel position
 * by a fraction of a cell, or change grid coordinates and snap the pixel position to them.
 * Detruire unlinks the block from its aggregate's list and from the Grille singleton's table.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Tetris_n_Slash
{
    class Block : Sprite, ICloneable
    {
        #region Enumerators
        public enum BlockDestructionState
        {
            Intact = 0,
            Damaged = 1,
            HeavilyDamaged = 2,
            Destroyed = 3
        }
        #endregion

        #region Textures
        Texture2D _textureCrack1;
        Texture2D _textureCrack2;
        #endregion

        #region Properties
        public Tetra Tetramino { get; private set; }
        public BlockDestructionState Etat { get; private set; }
        private int EnHaut { get; set; }
        public int PVmax { get; private set; }
        public int PV { get; private set; }
        public int XGrille { get; set; }
        public int YGrille { get; set; }
        public Agregat Agregat { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Grid coordinates come from truncating the pixel position divided by Grille.Nbpx, so a
        /// block 2.5 cells from the left is in column 2.
        /// </summary>
        public Block(Vector2 pos, Tetra tetra, int width, int height, Agregat agregat)
        {
            this.Tetramino = tetra;
            this.PVmax = 100;
            this.PV = this.PVmax;
            base.Initialize();
            this.Position = pos;
            this.XGrille = (int)(pos.X / Grille.Nbpx);
            this.YGrille = (int)(pos.Y / Grille.Nbpx);
            this.Direction = Vector2.UnitY;
            this.Speed = new Vector2(0.1f, 0.1f);
            this.Width = width;
            this.Height = height;
            this.Agregat = agregat;
            this.Etat = BlockDestructionState.Intact;
        }
        /// <summary>
        /// Leaves grid coordinates, size and Agregat at their defaults. Etat starts at Intact
        /// because that is the enum's zero value.
        /// </summary>
        public Block(Vector2 pos, Tetra tetra)
        {
            this.Tetramino = tetra;
            this.PVmax = 100;
            this.PV = this.PVmax;
            base.Initialize();
            this.Position = pos;
            this.Direction = Vector2.UnitY;
            this.Speed = new Vector2(0.1f, 0.1f);
        }
        public Block(Vector2 pos, Tetra tetra, int pvMax) : this(pos, tetra)
        {
            this.PVmax = pvMax;
            this.PV = this.PVmax;
        }
        #endregion

        #region Clone method
        /// <summary>
        /// Shallow copy: the clone shares Tetramino, Agregat and the crack textures with the
        /// original.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        #region Methods
        public void Initialize()
        {            
            base.Initialize();            
            this.Speed = new Vector2(0.1f, 0.1f);
        }

        /// <summary>
        /// Thresholds are tested from the lowest up, so the first match wins. With PVmax 100, PV 70
        /// or 50 gives Damaged, 49 gives HeavilyDamaged, and 0 or below gives Destroyed. At 75 or
        /// more no state is assigned, so Etat keeps its previous value.
        /// </summary>
        public void SubirDegats(int nbDegats)
        {
            this.PV -= nbDegats;
            if (this.PV <=0)
            {
                this.Etat = BlockDestructionState.Destroyed;
                return ;            
            }
            if(this.PV < this.PVmax/2)
            {
                this.Etat = BlockDestructionState.HeavilyDamaged;
                return ;            
            }
            if(this.PV<(this.PVmax*3/4))
            {
                this.Etat = BlockDestructionState.Damaged;
                return ;            
            }

        }

        /// <summary>
        /// Requires Agregat to be set and the grid coordinates to lie inside the table.
        /// </summary>
        public void Detruire()
        {
            this.Agregat.Blocks.Remove(this);
            Grille.Instance.Tableau[this.XGrille, this.YGrille] = null;
        }

        /// <summary>
        /// Moves only the drawn position, e.g. 0.5 draws the block halfway toward the next column,
        /// while XGrille stays put.
        /// </summary>
        public void MoveHorizontalPosition(float ratioCellShifting)
        {
            this.Position = new Vector2((XGrille + ratioCellShifting) * Grille.Nbpx, this.Position.Y);
        }

        /// <summary>
        /// Updates the column first, then snaps pixel X to it, which drops any fractional shift.
        /// </summary>
        public void MoveHorizontal(int numberOfCellsShifting)
        {
            this.XGrille += numberOfCellsShifting;
            this.Position = new Vector2(this.XGrille * Grille.Nbpx, this.Position.Y);
        }

        public void MoveVerticalPosition(float ratioCellShifting)
        {
            this.Position = new Vector2(this.Position.X, (YGrille + ratioCellShifting) * Grille.Nbpx);
        }

        public void MoveVertical(int numberOfCellsShifting)
        {
            this.YGrille += numberOfCellsShifting;
            this.Position = new Vector2(this.Position.X, this.YGrille * Grille.Nbpx);
        }

        #endregion

        #region Draw
        /// <summary>
        /// Intact and Destroyed blocks get no overlay. The crack is drawn over the block's own
        /// rectangle, moved down by Grille.YStartShift.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            base.Draw(spriteBatch, gameTime);
            if (this.Etat == BlockDestructionState.Damaged)
            {
                spriteBatch.Draw(_textureCrack1, new Rectangle((int)this.Position.X, (int)this.Position.Y + Grille.YStartShift, this.Width, this.Height), null, Color.White);    
            }
            else if (this.Etat == BlockDestructionState.HeavilyDamaged)
            {
                spriteBatch.Draw(_textureCrack2, new Rectangle((int)this.Position.X, (int)this.Position.Y + Grille.YStartShift, this.Width, this.Height), null, Color.White);    
            }
            
        }
        #endregion

        #region Load content
        /// <summary>
        /// Both crack textures are loaded only here, so this must run before Draw reaches a damaged
        /// block.
        /// </summary>
        public override void LoadContent(ContentManager content, string assetName)
        {
            base.LoadContent(content, assetName);
            this._textureCrack1 = content.Load<Texture2D>("crack1");
            this._textureCrack2 = content.Load<Texture2D>("crack2");

        }
        #endregion



    }
}
