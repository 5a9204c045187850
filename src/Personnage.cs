/*
 * Holds the shared state and grid physics of a game character: hit points, force, the current
 * animation state, and helpers that test its hitbox against the blocks in Grille.Instance.Tableau,
 * indexed by column then row. Position is the bottom-left corner of the character. Assigning Etat
 * resets the animation and sets Speed. Setting NumSprite resizes Width and Height from that
 * state's frame tables. The collision helpers adjust Position in place, and forcerDansGrille wraps
 * the character across the left and right edges. While the character straddles an edge,
 * PositionPortal holds the wrapped copy, and collision can test that copy instead of the main
 * position. Subclasses supply Mourir.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Tetris_n_Slash
{
    abstract class Personnage : Sprite
    {
        #region Attributes
        /// <summary>
        /// Collision box size, set once in the constructor to 80% of Width and 90% of Height from
        /// the stance frame. It does not follow later frame changes.
        /// </summary>
        private int _widthCollision;
        private int _heightCollision;
        private int _tailleSpriteY;
        private int _tailleSpriteX;
        private float _speedBase;
        private string _nomSprite;
        private Etat _etat;
        private int _elapsedTimeFall;
        private List<Block> _blocksHit;
        /// <summary>
        /// Cleared each time Etat changes to a different state.
        /// </summary>
        public Rectangle _hitBoxAttack;
        /// <summary>
        /// True while the character overlaps the left or right grid edge. forcerDansGrille sets it
        /// and collision reads it.
        /// </summary>
        public bool _isInPortal;
        /// <summary>
        /// Position of the wrapped copy on the far side of the grid. It is only kept up to date
        /// while _isInPortal is true.
        /// </summary>
        public Vector2 PositionPortal;
        public Rectangle _hitBoxAttackPortal;
        #endregion

        #region Properties
        /// <summary>
        /// Called by SubirDegats whenever PV ends at zero or below, including on each further hit
        /// after that.
        /// </summary>
        public abstract void Mourir();
        public int TailleSpriteY
        {
            get { return _tailleSpriteY; }
            set { _tailleSpriteY = value; }
        }
        public int TailleSpriteX
        {
            get { return _tailleSpriteX; }
            set { _tailleSpriteX = value; }
        }
        /// <summary>
        /// This hides Sprite.NumSprite rather than overriding it, so writes through a Sprite
        /// reference skip the resize below. The width is only updated when the index exists in
        /// TailleX.
        /// </summary>
        public new int NumSprite
        {
            get { return base.NumSprite; }
            set 
            { 
                base.NumSprite = value;
                                
                if(NumSprite < Etat.TailleX.Length) {
                    Width = (int)((Etat.TailleX[NumSprite])*CoeffDraw);
                }
                Height = (int)(Etat.TailleY*CoeffDraw);
            }
        }
        public float SpeedBase
        {
            get { return _speedBase; }
        }
        public int PVmax
        {
            get;
            private set;
        }
        public int PV
        {
            get;
            private set;
        }
        public int Force
        {
            get;
            private set;
        }
        public string NomSprite
        {
            get { return _nomSprite; }
            set { _nomSprite = value; }
        }
        public Etat Etat
        {
            get { return _etat; }
            set
            {
                // Assigning a state with the same Nom returns early, so setting the current state
                // every frame does not restart its animation. The first assignment goes through
                // because _etat starts null.
                if (_etat != null && _etat.Nom == value.Nom)
                    return;

                _etat = value;

                // JUMP states and names not listed keep the current Speed. The other listed states
                // set a horizontal speed or stop the character.
                if (_etat.Nom == "STANCE")
                    Speed = Vector2.Zero;
                else if (_etat.Nom == "RUN")
                    Speed = new Vector2(0.075f,0);
                else if (_etat.Nom.StartsWith("JUMP"))
                {
                }
                else if (_etat.Nom == "TAKING DAMAGE")
                    Speed = Vector2.Zero;
                else if (_etat.Nom == "COMBO EPEE")
                    Speed = new Vector2(0.002f, 0);

                ElapsedTime = 0;
                // This goes through the NumSprite setter above, so Width and Height take the first
                // frame's size of the new state.
                NumSprite = 0;
                _hitBoxAttack = Rectangle.Empty;
            }
        }
        public int ElapsedTimeFall
        {
            get { return _elapsedTimeFall; }
            set { _elapsedTimeFall = value; }
        }
        public List<Block> BlocksHit
        {
            get { return _blocksHit; }
            set { _blocksHit = value; }
        }
        #endregion

        #region Constructor
        public Personnage(int pvMax, string nomSprite, int force, Vector2 pos)
        {
            PVmax = pvMax;
            PV = pvMax;
            _nomSprite = nomSprite;
            Force = force;
            // Sprite.Initialize resets Position, Direction, Speed and CoeffDraw, so it has to run
            // before Position is set.
            base.Initialize();
            Position = pos;
            Speed = Vector2.Zero;
            _speedBase = 0.15f;
            // The state must be set before the collision sizes below, because it is what gives
            // Width and Height their values.
            Etat = Etat.Stance();

            _widthCollision = (int)(Width * 0.8f);
            _heightCollision = (int)(Height * 0.9f);
            _blocksHit = new List<Block>();
            _elapsedTimeFall = 600;
            _hitBoxAttack = Rectangle.Empty;
            _isInPortal = false;
        }
        #endregion

        #region Methods

        #region Initialize
        /// <summary>
        /// This hides Sprite.Initialize, so a call through a Sprite reference runs only the base
        /// version.
        /// </summary>
        public virtual new void Initialize()
        {
            base.Initialize();
            Speed = Vector2.Zero;
        }
        #endregion

        #region Subir des Dégats
        public void SubirDegats(int nbDegats)
        {
            PV -= nbDegats;
            if(PV <= 0)
            {
                Mourir();
            }
        }
        #endregion

        #region Deplacer
        public void Deplacer(Vector2 deplacement)
        {
            Position += deplacement;
        }
        #endregion

        #region Update
        public virtual void Update(GameTime gameTime, Grille grille)
        {
            // Only applies Sprite's movement. Collision and wrapping are left to the callers of
            // the protected helpers.
            base.Update(gameTime);
        }
        #endregion

        #region LoadContent
        public virtual void LoadContent(ContentManager content)
        {
            Texture = content.Load<Texture2D>(_nomSprite);
        }
        #endregion

        #region CollisionBas()
        /// <summary>
        /// Returns true when the character's full-size box overlaps a block in the row holding its
        /// feet (Y / Nbpx). Only the columns spanned by Width are checked. On the first overlap it
        /// snaps the feet one pixel above that block's rectangle and stops. Here the block
        /// rectangle runs upward from the block's Position.Y, while the other helpers run it
        /// downward.
        /// </summary>
        protected bool collisionBas()
        {
            Rectangle hitBoxHero = new Rectangle((int)Position.X, (int)Position.Y - Height, Width, Height);
            Rectangle hitBoxBloc;
            bool resultat = false; // Retourne true si y'a un choc, sinon false

            // Pour chaque block de la même hauteur ou moins hauteur que le héro
            // On teste si il y a intersection, si oui resultat = true
            // Puis, Hero.Y = Bloc.Y - 1 (Je le décale de 1px pour ne pas ne rentrer jamais dans le block)
            int etage = ((int)Position.Y) / Grille.Nbpx;
            for (int i = (int)Position.X / Grille.Nbpx; i < (int)((Position.X + Width) / Grille.Nbpx) + 1 && i < Grille.NbCols; i++)
            {
                if (Grille.Instance.Tableau[i, etage] != null)
                {
                    hitBoxBloc = new Rectangle((int)Grille.Instance.Tableau[i, etage].Position.X, (int)Grille.Instance.Tableau[i, etage].Position.Y - Grille.Instance.Tableau[i, etage].Height, Grille.Instance.Tableau[i, etage].Width, Grille.Instance.Tableau[i, etage].Height);
                    
                    if(hitBoxHero.Intersects(hitBoxBloc))
                    {
                        resultat = true;
                        Position = new Vector2(Position.X, hitBoxBloc.Y - 1);
                        break;
                    }
                }
            }

            return resultat;
        }
        #endregion

        #region detectionVide()
        /// <summary>
        /// Returns true when nothing holds the character up. While in JUMP UP or JUMP DOWN no test
        /// runs, resultat stays false, and the method returns true.
        /// </summary>
        protected bool detectionVide()
        {
            bool resultat = false;

            // On ne tombe pas si le perso saute
            if (Etat.Nom != "JUMP UP" && Etat.Nom != "JUMP DOWN")
            {
                Rectangle hitBoxHero = new Rectangle((int)Position.X, (int)Position.Y - _heightCollision, _widthCollision, _heightCollision);
                
                // Feet in the grid's last pixel row or below count as standing on the floor.
                if (((int)Position.Y) >= Grille.NbLignes * Grille.Nbpx - 1)
                {
                    resultat = true;
                }
                else
                {
                    Rectangle hitboxBloc;
                    // Only two rows are scanned: the row below the feet (clamped to the last row)
                    // and the feet's own row.
                    int etageCommence = (int)Position.Y / Grille.Nbpx + 1;
                    if (etageCommence >= Grille.NbLignes)
                        etageCommence = Grille.NbLignes - 1;

                    // Pas de hauteur max pour la grille, sinon perso "colé" à la grille et qui tombe, continue tomber dans le vide
                    for (int i = etageCommence; i > (int)(Position.Y / Grille.Nbpx) - 1 && i >= 0; i--)
                    {
                        // Test sur toutes les briques de la hauteur ou moins qui sont à la largeur du perso 
                        for (int j = (int)Position.X / Grille.Nbpx; j < (int)((Position.X + _widthCollision) / Grille.Nbpx) + 1 && j < Grille.NbCols; j++)
                        {
                            if (Grille.Instance.Tableau[j,i] != null)
                            {
                                hitboxBloc = new Rectangle((int)Grille.Instance.Tableau[j, i].Position.X, (int)Grille.Instance.Tableau[j, i].Position.Y, Grille.Instance.Tableau[j, i].Width, Grille.Instance.Tableau[j, i].Height);
                                
                                // The bottom of the hitbox is (int)Position.Y. A block supports
                                // the character when its top is 0 to 2 pixels below that. Feet at
                                // Y 119.5 are held by a block at Y 120 (difference -1), but not by
                                // one at Y 123 (difference -4).
                                if ((hitBoxHero.Y + hitBoxHero.Height) - hitboxBloc.Y <= 0 && (hitBoxHero.Y + hitBoxHero.Height) - hitboxBloc.Y >= -2)   // Le héro ne peut tomber que sur un block
                                {
                                    resultat = true;
                                }
                            }
                        }
                    }
                }
            }

            return !resultat;
        }
        #endregion

        #region Collision()
        /// <summary>
        /// Test les collisions dans la grille et corrige la position des grilles pour pas que le personnage disparaisse dans un bloc
        /// </summary>
        protected bool collision(bool testPortal)
        {
            // With testPortal the wrapped copy's X is tested. Y is shared by both copies.
            float posX = (testPortal) ? PositionPortal.X : Position.X;

            Rectangle hitBoxHero = new Rectangle((int)posX, (int)Position.Y - _heightCollision, _widthCollision, _heightCollision);
            Rectangle hitBoxBloc;

            // Retourne true si y'a un choc, sinon false
            bool resultat = false;
            bool heroEnDessous = false;
            bool first = true;

            #region Mur
            // Both passes scan the cells covered by the collision box, with the start column
            // clamped into the grid.
            int col = (int)posX / Grille.Nbpx;
            if (col < 0)
                col = 0;
            if (col >= Grille.NbCols)
                col = Grille.NbCols - 1;

            for (; col < (int)((posX + _widthCollision) / Grille.Nbpx) + 1 && col < Grille.NbCols; col++)
            {
                for (int etage = (int)(Position.Y - _heightCollision) / Grille.Nbpx; etage < (int)(Position.Y / Grille.Nbpx) + 1 && etage < Grille.NbLignes; etage++)
                {
                    if (Grille.Instance.Tableau[col, etage] != null)
                    {
                        hitBoxBloc = new Rectangle((int)Grille.Instance.Tableau[col, etage].Position.X, (int)Grille.Instance.Tableau[col, etage].Position.Y,
                                                                Grille.Instance.Tableau[col, etage].Width, Grille.Instance.Tableau[col, etage].Height);

                        if (hitBoxHero.Intersects(hitBoxBloc))
                        {
                            // Horizontal pushes only apply when the overlap is shallower than 5
                            // px. A block spanning 60 to 90 and a hero at X 87 give -3, so the
                            // hero moves to X 91. On the other side, the hero's right edge is set
                            // flush with the block's left edge. hitBoxHero is changed in place, so
                            // the second pass sees the corrected X.
                            if (hitBoxHero.X > hitBoxBloc.X && hitBoxHero.X - (hitBoxBloc.X + hitBoxBloc.Width) < 0 && hitBoxHero.X - (hitBoxBloc.X + hitBoxBloc.Width) > -5)
                            {
                                resultat = true;
                                hitBoxHero.X = hitBoxBloc.X + hitBoxBloc.Width + 1;
                            }
                            else if (hitBoxHero.X < hitBoxBloc.X && hitBoxHero.X + hitBoxHero.Width - hitBoxBloc.X > 0 && hitBoxHero.X + hitBoxHero.Width - hitBoxBloc.X < 5)
                            {
                                resultat = true;
                                hitBoxHero.X = hitBoxBloc.X - hitBoxHero.Width;
                            }
                        }
                    }
                }
            }
            #endregion

            #region En Dessous et Au Dessus
            col = (int)posX / Grille.Nbpx;
            if (col < 0)
                col = 0;
            if (col >= Grille.NbCols)
                col = Grille.NbCols - 1;

            for (; col < (int)((posX + _widthCollision) / Grille.Nbpx) + 1 && col < Grille.NbCols; col++)
            {
                for (int etage = (int)(Position.Y - _heightCollision) / Grille.Nbpx; etage < (int)(Position.Y / Grille.Nbpx) + 1 && etage < Grille.NbLignes; etage++)
                {
                    if (Grille.Instance.Tableau[col, etage] != null)
                    {
                        hitBoxBloc = new Rectangle((int)Grille.Instance.Tableau[col, etage].Position.X, (int)Grille.Instance.Tableau[col, etage].Position.Y,
                                                                Grille.Instance.Tableau[col, etage].Width, Grille.Instance.Tableau[col, etage].Height);

                        // En dessous
                        if(hitBoxHero.Intersects(hitBoxBloc)
                            && hitBoxHero.Y - hitBoxHero.Height < hitBoxBloc.Y + hitBoxBloc.Height
                            && hitBoxHero.Y >= hitBoxBloc.Y // Le Personnage doit-être en COLLISION SUR Y !!! (Position.Y / Grille.Nbpx) n'est pas suffisant en 1er test)
                        )
                        {
                            resultat = true;
                            heroEnDessous = true;
                            hitBoxHero.Y = hitBoxBloc.Y + hitBoxBloc.Height; // Je met le Héro en dessous de la brique
                            
                            // If there is no room under the block (below the grid bottom, or the
                            // next cell down is filled), the box is moved to Y 0 and Points loses
                            // 50. Otherwise the hero falls with the block's Speed.
                            if (hitBoxHero.Y + hitBoxHero.Height > Grille.NbLignes * Grille.Nbpx || Grille.Instance.Tableau[col, etage + 1] != null)
                            {
                                hitBoxHero.Y = 0;
                                // Le HERO A PRIS UN BLOC EN TEST
                                Grille.Instance.Points -= 50;
                            }
                            else
                            {
                                Etat = Etat.JumpDown();
                                Speed = Grille.Instance.Tableau[col, etage].Speed;
                            }
                        }

                        // Au dessus
                        if (hitBoxHero.Intersects(hitBoxBloc))
                        {
                            resultat = true;
                            // Landing: in a JUMP state, with the box bottom 1 to 4 px into a
                            // block's top. If the hero was already pushed down by a block in this
                            // call, it gets the same Y 0 and 50-point penalty. Otherwise it is set
                            // on the block and goes to Stance, which also zeroes Speed.
                            if(first && Etat.Nom.StartsWith("JUMP")
                                && hitBoxHero.Y + hitBoxHero.Height - hitBoxBloc.Y > 0 && hitBoxHero.Y + hitBoxHero.Height - hitBoxBloc.Y < 5
                                && hitBoxHero.Y - hitBoxHero.Height < hitBoxBloc.Y)
                            {
                                if (heroEnDessous)
                                {
                                    hitBoxHero.Y = 0;
                                    // Le HERO A TAPE UN BLOC EN TEST
                                    Grille.Instance.Points -= 50;
                                }
                                else
                                {
                                    hitBoxHero.Y = hitBoxBloc.Y - hitBoxHero.Height; // J'affecte le Héro au dessus Y de la Brique en "Bas"
                                    Etat = Etat.Stance();
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            if (resultat)
            {
                if (testPortal)
                {
                    // The offset between the two copies is taken before either one moves. This
                    // keeps them the same distance apart after the correction. With Position.X -10
                    // and PositionPortal.X 590 (offset -600), a portal box moved to 595 gives
                    // Position.X -5.
                    float deplacementX = Position.X - PositionPortal.X;
                    PositionPortal = new Vector2(hitBoxHero.X, hitBoxHero.Y + hitBoxHero.Height);
                    Position = new Vector2(PositionPortal.X + deplacementX, hitBoxHero.Y + hitBoxHero.Height); // Je classe ma position dans une Grille.Position VALABLE
                }
                else
                {
                    float deplacementX = Position.X - PositionPortal.X;
                    // Position is rebuilt as the box's bottom-left, so the box's Y correction
                    // turns back into a feet position.
                    Position = new Vector2(hitBoxHero.X, hitBoxHero.Y + hitBoxHero.Height); // Je classe ma position dans une Grille.Position VALABLE
                    if (_isInPortal)
                    {
                        PositionPortal = new Vector2(Position.X - deplacementX, hitBoxHero.Y + hitBoxHero.Height);
                    }
                }
            }

            return resultat;
        }
        #endregion

        #region forcer dans grille
        /// <summary>
        /// Clamps the character to the top and bottom of the grid and wraps it horizontally over
        /// the grid width W = NbCols*Nbpx. The left-side branches run before the right-side ones,
        /// and only one of them applies per call.
        /// </summary>
        protected void forcerDansGrille()
        {
            // En haut
            if (Position.Y - Height < 0) // Sortie de grille, je me le met à la sortie d la grille
            {
                Position = new Vector2(Position.X, Height);
            }

            // Si Goodness continue à se déplacer, qu'elle est au niveau 0 et quelle sort de la grille
            if (Position.X + Width <= 0)
            {                
                _isInPortal = false;
                Position = new Vector2(Grille.NbCols * Grille.Nbpx + Position.X, Position.Y); // Goodness réapparait de l'autre coté de l'écran
            }
            else if (Position.X + Width / 2 < 0)
            {
                _isInPortal = true;
                PositionPortal.X = Position.X;
                Position = new Vector2(Grille.NbCols * Grille.Nbpx + Position.X, Position.Y);
            }
            else if (Position.X < 0)
            {
                _isInPortal = true;
                PositionPortal = new Vector2(Grille.NbCols * Grille.Nbpx + Position.X, Position.Y);
            }
            else if (Position.X >= Grille.NbCols*Grille.Nbpx)
            {
                _isInPortal = false;
                Position = new Vector2(Position.X - Grille.NbCols * Grille.Nbpx, Position.Y);
            }
            else if (Position.X + Width/2 > Grille.NbCols*Grille.Nbpx)
            {
                _isInPortal = true;
                PositionPortal.X = Position.X;
                Position = new Vector2(Position.X - Grille.NbCols * Grille.Nbpx, Position.Y);
            }
            else if (Position.X + Width > Grille.NbCols * Grille.Nbpx)
            {
                _isInPortal = true;
                PositionPortal = new Vector2(Position.X - Grille.NbCols * Grille.Nbpx, Position.Y);
            }
            else
            {
                _isInPortal = false;
            }
            
            // En bas
            if (((int)Position.Y)/Grille.Nbpx >= Grille.NbLignes) // Sortie de grille, je me le met à la sortie d la grille
            {
                Position = new Vector2(Position.X, Grille.NbLignes * Grille.Nbpx - 0.1f);
                Etat = Etat.Stance(); 
            }
        }
        #endregion

        #region getCollidedBlocks()
        /// <summary>
        /// Returns every block whose rectangle (Position as top-left) intersects objectToCollide,
        /// or an empty list. The cell range reaches one cell past the right and bottom edges and is
        /// clamped into the grid. With Nbpx 30, Left 45 and Right 100, columns 1 to 4 are checked.
        /// </summary>
        protected List<Block> getCollidedBlocks(Rectangle objectToCollide)
        {
            List<Block> colliders = new List<Block>();
            
            int colGoTest = objectToCollide.Left / Grille.Nbpx;
            int lineGoTest = objectToCollide.Top / Grille.Nbpx;
            int colEndTest = objectToCollide.Right / Grille.Nbpx + 1;
            int lineEndTest = objectToCollide.Bottom / Grille.Nbpx + 1;

            if (colGoTest < 0)
                colGoTest = 0;
            if (lineGoTest < 0)
                lineGoTest = 0;
            if (colEndTest >= Grille.NbCols)
                colEndTest = Grille.NbCols -1;
            if (lineEndTest >= Grille.NbLignes)
                lineEndTest = Grille.NbLignes -1;

            for (int i = colGoTest; i <= colEndTest; i++)
            {
                for (int j = lineGoTest; j <= lineEndTest; j++)
                {
                    if (Grille.Instance.Tableau[i, j] != null) // On ne vérifie la collision que si dispo dans le tableau
                    {
                        Rectangle hitBoxBloc = new Rectangle((int)Grille.Instance.Tableau[i, j].Position.X, (int)Grille.Instance.Tableau[i, j].Position.Y,
                            Grille.Instance.Tableau[i, j].Width, Grille.Instance.Tableau[i, j].Height);

                        if (objectToCollide.Intersects(hitBoxBloc))
                        {
                            colliders.Add(Grille.Instance.Tableau[i, j]);
                        }
                    }
                }
            }

            return colliders;
        }
        #endregion

        #region Draw
        /// <summary>
        /// An empty override, so a Personnage draws nothing unless a subclass overrides Draw again.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
        }
        #endregion
        #endregion

    }
}
