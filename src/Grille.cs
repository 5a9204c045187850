/*
 * Holds the playfield of a falling-block game as a column-major Block[x, y] array with row 0 at
 * the top. It also keeps the list of landed Agregat groups and the blocks of the tetromino that is
 * currently falling. Update runs once per frame: DeleteBlocks clears full rows, UpdateTetromino
 * steps the falling piece, and then at most one animated move advances (a horizontal push, a
 * vertical push, or gravity falling of loose Agregats). Each finished move shifts block
 * coordinates and calls RefreshGrid, which moves every Block into the array cell named by its own
 * XGrille/YGrille. TestIfVerticalMove then recomputes which Agregats still fall. All three moves
 * share one timer and one cell-distance counter, and the constructor overwrites the static
 * dimensions and Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Tetris_n_Slash
{
    /// <summary>
    /// A single grid instance per game; block coordinates, array cells and Agregat membership have
    /// to be kept in step by the methods below.
    /// </summary>
    class Grille
    {
        /// <summary>
        /// Points to the most recently constructed grid, because the constructor assigns it.
        /// </summary>
        public static Grille Instance = null;

        private static int yStartShift = 30;

        /// <summary>
        /// Grid size and cell size are static, so they are shared by every Grille and by any code
        /// reading them, and the last constructor call wins.
        /// </summary>
        private static int _nbLignes;
        private static int _nbCols;
        /// <summary>
        /// Edge length of one cell in the units of Block.Position: newTetramino multiplies grid
        /// offsets by it to place blocks.
        /// </summary>
        private static int _nbpx;

        public static int NbLignes { get { return _nbLignes; } set { _nbLignes = value; } }
        public static int NbCols { get { return _nbCols; } set { _nbCols = value; } }
        public static int Nbpx { get { return _nbpx; } set { _nbpx = value; } }

        /// <summary>
        /// Indexed [column, row], with row 0 at the top and row _nbLignes - 1 as the floor,
        /// matching the spawn at y 0 and the landing test against _nbLignes - 1.
        /// </summary>
        private Block[,] _grille;
        /// <summary>
        /// Only landed groups live here; the falling tetromino's Agregat is added when it lands in
        /// UpdateTetromino.
        /// </summary>
        private List<Agregat> _agregats;

        private Random r;

        /// <summary>
        /// Empty whenever no piece is falling; UpdateTetromino does nothing until newTetramino
        /// fills it again.
        /// </summary>
        private List<Block> _tetraEnCours;

        /// <summary>
        /// Cells to shift by -1 and +1 during a push; for a horizontal push -1 is a column to the
        /// left, for a vertical push -1 is a row up and +1 a row down.
        /// </summary>
        private List<Point> _moveLeft;
        private List<Point> _moveRight;

        // liste des cases en train d'être pushé
        private List<Point> _pushedCells;

        /// <summary>
        /// Progress counters for the running animation, in cells: current is elapsed time times
        /// speed, and target is the cell boundary that triggers the next whole-cell shift.
        /// </summary>
        private int _targetCellDistance = 1;
        private float _currentCellDistance;

        /// <summary>
        /// Milliseconds since the current move started; Update adds to it only while some move is
        /// pending, and every finished move resets it to 0.
        /// </summary>
        private double _elapsedTimeMove;
        /// <summary>
        /// Speeds in cells per millisecond: 0.002 means 500 ms to travel one cell.
        /// </summary>
        private double _blockVerticalSpeed = 0.002;
        private double _blockHorizontalSpeed = 0.002;

        private bool _pushedHorizontalMove;
        private bool _pushedVerticalMove;
        private bool _verticalMove;

        /// <summary>
        /// Separate timer for the falling tetromino; it steps one row whenever timer times
        /// _tetrominoSpeed exceeds 1.
        /// </summary>
        private double _elapsedTimeMoveTetromino;
        private double _tetrominoSpeed;
        private double _tetrominoBaseSpeed = 0.001;

        /// <summary>
        /// Set from outside; while true the tetromino's speed is multiplied by 4.
        /// </summary>
        public bool tetroSpeedUp;

        /// <summary>
        /// Each cleared row adds 100 points and 0.25 level while the level is below 15, so starting
        /// from 1 the cap of 15 is reached after 56 rows.
        /// </summary>
        private int _points;
        private float _level = 1f;
        private bool gameOver;

        public int Points { get { return _points; } set { _points = value; } }
        public float Level { get { return _level; } }
        public bool GameOver { get { return gameOver; } set { gameOver = value; } }
        

        public Block[,] Tableau
        {
            get { return _grille; }
            set { _grille = value; }
        }

        public List<Agregat> Agregats
        {
            get { return _agregats; }
            set { _agregats = value; }
        }

        public List<Block> TetraEnCours
        {
            get { return _tetraEnCours; }
            set { _tetraEnCours = value; }
        }

        public bool PushedHorizontalMove { get { return _pushedHorizontalMove; } }
        public bool PushedVerticalMove { get { return _pushedVerticalMove; } set { _pushedVerticalMove = value; } }
        public bool VerticalMove { get { return _verticalMove; } }
        public static int YStartShift { get { return yStartShift; } }

        /// <summary>
        /// Arguments are columns, rows and cell size, and the array is allocated as [columns, rows]
        /// to match the [x, y] indexing used everywhere.
        /// </summary>
        public Grille(int nbcols, int nblignes, int nbpx)
        {
            Grille.Instance = this;

            _grille = new Block[nbcols, nblignes];

            Grille._nbLignes = nblignes;
            Grille._nbCols = nbcols;
            Grille._nbpx = nbpx;

            r = new Random();

            _agregats = new List<Agregat>();

            _tetraEnCours = new List<Block>();

            _moveLeft = new List<Point>();
            _moveRight = new List<Point>();

            _pushedCells = new List<Point>();
        }

        /// <summary>
        /// Only forgets which blocks form the falling piece; the blocks stay in _grille.
        /// </summary>
        private void resetTetraEnCours()
        {
            _tetraEnCours.Clear();
        }

        /// <summary>
        /// Spawns a four-block piece in the top rows, records it as the falling piece, and puts it
        /// into the grid.
        /// </summary>
        public void newTetramino(Tetra tetra, ContentManager content)
        {
            // Picks the left column so a piece tetra.NbCols wide fits: with 10 columns and a
            // 3-wide piece, Next(8) gives 0 to 7, so the piece spans at most columns 7 to 9.
            int coordX = r.Next(_nbCols - tetra.NbCols + 1);
            Vector2 movement = new Vector2(coordX, 0);
            Agregat agregat  = new Agregat(tetra.Nom);
            // Each block gets a pixel position (column offset plus the piece's own cell offset,
            // times _nbpx), the shared Tetra and the new Agregat, so all four belong to one group.
            Block block1 = new Block((movement + tetra.Block1) * _nbpx, tetra, _nbpx, _nbpx, agregat);
            Block block2 = new Block((movement + tetra.Block2) * _nbpx, tetra, _nbpx, _nbpx, agregat);
            Block block3 = new Block((movement + tetra.Block3) * _nbpx, tetra, _nbpx, _nbpx, agregat);
            Block block4 = new Block((movement + tetra.Block4) * _nbpx, tetra, _nbpx, _nbpx, agregat);
            agregat.Add(block1);
            agregat.Add(block2);
            agregat.Add(block3);
            agregat.Add(block4);

            this._tetraEnCours.Clear();
            this._tetraEnCours.Add(block1);
            this._tetraEnCours.Add(block2);
            this._tetraEnCours.Add(block3);
            this._tetraEnCours.Add(block4);

            // If any spawn cell is already occupied, only gameOver is raised; the assignments
            // below still run and put the new blocks into those cells.
            if (this._grille[block1.XGrille, block1.YGrille] != null || this._grille[block2.XGrille, block2.YGrille] != null || this._grille[block3.XGrille, block3.YGrille] != null || this._grille[block4.XGrille, block4.YGrille] != null)
            {
                this.gameOver = true;
            }

            this._grille[block1.XGrille, block1.YGrille] = block1;
            this._grille[block2.XGrille, block2.YGrille] = block2;
            this._grille[block3.XGrille, block3.YGrille] = block3;
            this._grille[block4.XGrille, block4.YGrille] = block4;

            // Textures are loaded per block from the path stored on its Tetramino.
            this._grille[block1.XGrille, block1.YGrille].LoadContent(content, this._grille[block1.XGrille, block1.YGrille].Tetramino.Chemin);
            this._grille[block2.XGrille, block2.YGrille].LoadContent(content, this._grille[block2.XGrille, block2.YGrille].Tetramino.Chemin);
            this._grille[block3.XGrille, block3.YGrille].LoadContent(content, this._grille[block3.XGrille, block3.YGrille].Tetramino.Chemin);
            this._grille[block4.XGrille, block4.YGrille].LoadContent(content, this._grille[block4.XGrille, block4.YGrille].Tetramino.Chemin);
        }


        /// <summary>
        /// Draws every occupied cell, column by column; empty cells are skipped.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for(int x = 0; x < _nbCols; x++)
            {
                for (int y = 0; y < _nbLignes; y++)
                {
                    if (this._grille[x, y] != null)
                    {
                        this._grille[x, y].Draw(spriteBatch, gameTime);
                    }
                }
            }   
        }

        /// <summary>
        /// Reloads the texture of every block currently in the grid, each from its own Tetramino
        /// path.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            for (int x = 0; x < _nbCols; x++)
            {
                for (int y = 0; y < _nbLignes; y++)
                {
                    if (this._grille[x, y] != null)
                    {
                        this._grille[x, y].LoadContent(content, this._grille[x, y].Tetramino.Chemin);
                    }
                }
            }  
        }

        /// <summary>
        /// The order is deliberate: full rows are cleared before the piece steps, and a horizontal
        /// push takes priority over a vertical push, which in turn blocks gravity falling. After
        /// each finished move the Agregats are re-evaluated.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            DeleteBlocks();

            UpdateTetromino(gameTime);

            // All three moves read the same _elapsedTimeMove, so only one of them can be in
            // progress at a time.
            if (this._pushedHorizontalMove || _pushedVerticalMove || _verticalMove)
            {
                this._elapsedTimeMove += gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            // When a push finishes on this frame its flag drops to false, and TestIfVerticalMove
            // checks whether the shifted blocks now leave something unsupported.
            if (this._pushedHorizontalMove)
            {
                UpdatePushedHorizontalMove();
                if (!this._pushedHorizontalMove)
                {
                    TestIfVerticalMove();
                }
            }
            else if (_pushedVerticalMove)
            {
                UpdatePushedVerticalMove();
                if (!this._pushedVerticalMove)
                {
                    TestIfVerticalMove();
                }
            }

            // Gravity falling is paused while either push is running and resumes on the same frame
            // that a push ends.
            if (!_pushedHorizontalMove && !_pushedVerticalMove && _verticalMove)
            {
                UpdateVerticalMove();
                if (!_verticalMove)
                {
                    TestIfVerticalMove();
                }
            }
        }

        /// <summary>
        /// Advances the falling piece one row at a time and lands it on the floor or on another
        /// Agregat.
        /// </summary>
        private void UpdateTetromino(GameTime gameTime)
        {
            if (_tetraEnCours != null)
            {
                if(_tetraEnCours.Count > 0)
                {

                    // The piece stops being controlled once none of its blocks has PV above 0; the
                    // grid is refreshed and the list cleared so newTetramino can spawn the next
                    // one.
                    bool stop = true;
                    foreach (Block b in _tetraEnCours)
                    {
                        if (b.PV > 0)
                        {
                            stop = false;
                        }
                    }

                    if (stop)
                    {
                        _elapsedTimeMoveTetromino = 0;
                        RefreshGrid();

                        resetTetraEnCours();
                    }

                    // Speed grows with level: at level 1 it is 0.001 × (1/3 + 1) ≈ 0.00133, so one
                    // step takes 750 ms; at level 15 it is 0.006, about 167 ms; speed-up divides
                    // either by 4.
                    _tetrominoSpeed = _tetrominoBaseSpeed * ((_level / 3f) + 1);

                    if(tetroSpeedUp)
                    {
                        _tetrominoSpeed *= 4;
                    }

                    _elapsedTimeMoveTetromino += gameTime.ElapsedGameTime.TotalMilliseconds;

                    // The timer is reset only after an actual step, so a step that is cancelled
                    // below is retried on the next frame.
                    if (_elapsedTimeMoveTetromino * _tetrominoSpeed > 1)
                    {
                        bool cancel = false;

                        // During a horizontal push the piece must not drop into a cell that is
                        // being vacated or filled, so a block directly above any entry of
                        // _pushedCells holds the step back.
                        if (this._pushedHorizontalMove)
                        {
                            for (int i = 0; i < _tetraEnCours.Count; i++)
                            {
                                if (_pushedCells.Contains(new Point(_tetraEnCours[i].XGrille, _tetraEnCours[i].YGrille + 1)))
                                {
                                    cancel = true;
                                    break;
                                }
                            }
                        }

                        if (!cancel)
                        {
                            // si en dessous il y a un agrégat 
                            _tetraEnCours[0].Agregat.getAgregatsTenant(this);
                            // The Agregat supplies both landing inputs: the groups holding it
                            // (filled by getAgregatsTenant just above) and its lowest row.
                            _tetraEnCours[0].Agregat.getPlusBasNiveau();

                            // It lands on the floor row or on any holding Agregat; it then joins
                            // _agregats, and the list is cleared, so the move loop below runs zero
                            // times.
                            if (_tetraEnCours[0].Agregat.PlusBasNiveau == _nbLignes - 1 || _tetraEnCours[0].Agregat.AgregatTenants.Count != 0)
                            {
                                _agregats.Add(_tetraEnCours[0].Agregat);
                                resetTetraEnCours();
                                TestIfVerticalMove();

                            }

                            // sinon on piste
                            for (int i = 0; i < _tetraEnCours.Count; i++)
                            {
                                // Moves the block one row down; the array itself is brought in
                                // line by RefreshGrid below.
                                _tetraEnCours[i].MoveVertical(1);
                            }

                            _elapsedTimeMoveTetromino = 0;
                            RefreshGrid();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Animates the gravity fall of every moving Agregat, shifting a whole cell each time the
        /// target distance is crossed.
        /// </summary>
        private void UpdateVerticalMove()
        {
            // With 0.002 cells/ms, 250 ms gives 0.5, so blocks are drawn half a cell lower until
            // the 1-cell target is passed.
            _currentCellDistance = (float)(this._elapsedTimeMove * this._blockVerticalSpeed);

            // When the target is passed the blocks shift one cell, and the groups are re-tested
            // because landing may have changed.
            if (_currentCellDistance - _targetCellDistance > 0)
            {
                _currentCellDistance = _targetCellDistance;

                UpdateMovingBlocksCellVertical(1);
                TestIfVerticalMove();
                // If something still falls, the timer keeps running and the target moves to 2, so
                // at 700 ms (1.4 cells) the drawn offset is 1.4 - 1 = 0.4 of a cell.
                if (_verticalMove)
                {
                    _targetCellDistance++;
                }
                else
                {
                    _targetCellDistance = 1;
                    _currentCellDistance = 0;
                    this._elapsedTimeMove = 0;
                }
            }
            else
            {
                // Passes only the fraction of the current cell, because the whole cells already
                // travelled were applied to the block coordinates.
                UpdateMovingBlocksPositionVertical(_currentCellDistance - (_targetCellDistance - 1));
            }
        }

        /// <summary>
        /// Moves every block of a moving Agregat down by the given number of rows, then relocates
        /// the blocks in the array.
        /// </summary>
        private void UpdateMovingBlocksCellVertical(int numberOfCellsShifting)
        {
            for (int y = _nbLignes - 1; y >= 0; y--)
            {
                for (int x = 0; x < _nbCols; x++)
                {
                    if (_grille[x, y] != null && _grille[x, y].Agregat.IsMoving)
                    {
                        _grille[x, y].MoveVertical(numberOfCellsShifting);
                    }
                }
            }
            // Coordinates changed but the array did not, so RefreshGrid must run before anything
            // indexes _grille again.
            RefreshGrid();  
        }

        /// <summary>
        /// Sets the drawn offset of every falling block to the given fraction of a cell without
        /// changing its grid coordinates.
        /// </summary>
        private void UpdateMovingBlocksPositionVertical(float ratioCellShifting)
        {
            for (int y = _nbLignes - 1; y >= 0; y--)
            {
                for (int x = 0; x < _nbCols; x++)
                {
                    if (_grille[x, y] != null && _grille[x, y].Agregat.IsMoving)
                    {
                        _grille[x, y].MoveVerticalPosition(ratioCellShifting);
                    }
                }
            }
        }

        /// <summary>
        /// Animates a one-cell horizontal push; unlike falling, it always ends after a single cell.
        /// </summary>
        private void UpdatePushedHorizontalMove()
        {
            _currentCellDistance = (float)(this._elapsedTimeMove * this._blockHorizontalSpeed);

            if (_currentCellDistance - _targetCellDistance > 0)
            {
                _currentCellDistance = _targetCellDistance;

                // Once one cell is exceeded (500 ms at 0.002), the blocks are shifted, the shared
                // counters reset, and the flag cleared so Update re-tests gravity.
                UpdateMovingBlocksCellHorizontal(1);

                _targetCellDistance = 1;
                _currentCellDistance = 0;
                this._elapsedTimeMove = 0;
                this._pushedHorizontalMove = false;
            }
            else
            {
                UpdateMovingBlocksPositionHorizontal(_currentCellDistance - (_targetCellDistance - 1));
            }
        }

        /// <summary>
        /// Applies the queued horizontal push to block coordinates, then forgets the queued cells
        /// and the reserved cells so the falling piece may use them again.
        /// </summary>
        private void UpdateMovingBlocksCellHorizontal(int numberOfCellsShifting)
        {
            for (int i = 0; i < _moveLeft.Count; i++)
            {
                _grille[_moveLeft[i].X, _moveLeft[i].Y].MoveHorizontal(- numberOfCellsShifting);
            }
            for (int i = 0; i < _moveRight.Count; i++)
            {
                _grille[_moveRight[i].X, _moveRight[i].Y].MoveHorizontal(numberOfCellsShifting);
            }

            // Must be cleared before RefreshGrid, since a later push appends to these same lists.
            _moveLeft.Clear();
            _moveRight.Clear();
            _pushedCells.Clear();
            RefreshGrid();
        }

        /// <summary>
        /// Shifts the drawn position of queued blocks by a fraction of a cell, left for _moveLeft
        /// and right for _moveRight.
        /// </summary>
        private void UpdateMovingBlocksPositionHorizontal(float ratioCellShifting)
        {
            for (int i = 0; i < _moveLeft.Count; i++)
            {
                _grille[_moveLeft[i].X, _moveLeft[i].Y].MoveHorizontalPosition(-ratioCellShifting);
            }
            for (int i = 0; i < _moveRight.Count; i++)
            {
                _grille[_moveRight[i].X, _moveRight[i].Y].MoveHorizontalPosition(ratioCellShifting);
            }
        }

        /// <summary>
        /// Same one-cell animation as the horizontal push, but along a column.
        /// </summary>
        private void UpdatePushedVerticalMove()
        {
            // Timed with _blockHorizontalSpeed, so a vertical push lasts as long as a horizontal
            // one.
            _currentCellDistance = (float)(this._elapsedTimeMove * this._blockHorizontalSpeed);

            if (_currentCellDistance - _targetCellDistance > 0)
            {
                _currentCellDistance = _targetCellDistance;

                UpdatePushedMovingBlocksCellVertical(1);

                _targetCellDistance = 1;
                _currentCellDistance = 0;
                this._elapsedTimeMove = 0;
                this._pushedVerticalMove = false;
            }
            else
            {
                UpdatePushedMovingBlocksPositionVertical(_currentCellDistance - (_targetCellDistance - 1));
            }
        }

        /// <summary>
        /// _moveLeft entries go up one row and _moveRight entries down one row; _pushedCells is
        /// left untouched here.
        /// </summary>
        private void UpdatePushedMovingBlocksCellVertical(int numberOfCellsShifting)
        {
            for (int i = 0; i < _moveLeft.Count; i++)
            {
                _grille[_moveLeft[i].X, _moveLeft[i].Y].MoveVertical(-numberOfCellsShifting);
            }
            for (int i = 0; i < _moveRight.Count; i++)
            {
                _grille[_moveRight[i].X, _moveRight[i].Y].MoveVertical(numberOfCellsShifting);
            }

            _moveLeft.Clear();
            _moveRight.Clear();
            RefreshGrid();
        }

        /// <summary>
        /// Fractional vertical offset for queued blocks; negative moves them up.
        /// </summary>
        private void UpdatePushedMovingBlocksPositionVertical(float ratioCellShifting)
        {
            for (int i = 0; i < _moveLeft.Count; i++)
            {
                _grille[_moveLeft[i].X, _moveLeft[i].Y].MoveVerticalPosition(-ratioCellShifting);
            }
            for (int i = 0; i < _moveRight.Count; i++)
            {
                _grille[_moveRight[i].X, _moveRight[i].Y].MoveVerticalPosition(ratioCellShifting);
            }
        }


        /// <summary>
        /// Recomputes every Agregat's state after the grid changed; the order matters because later
        /// steps read the results of earlier ones.
        /// </summary>
        private void TestIfVerticalMove()
        {
            // Splitting runs first, so support links are computed on the final set of groups and
            // not on groups that are about to be replaced.
            fusionSeparationAgregat();
            setAllAgregatsTenant();
            foreach(Agregat a in _agregats)
            {
                a.Update(this);
            }
            
            // Uses the recomputed holders to decide which groups fall, and sets _verticalMove
            // accordingly.
            this.setMovingAgregats();
        }

        /// <summary>
        /// Clears full rows, then finalises destroyed blocks, and re-tests gravity if anything was
        /// removed.
        /// </summary>
        private void DeleteBlocks()
        {
            bool recursive = false;
            // Rows are scanned top-down, each independently.
            for (int y = 0; y < _nbLignes; y++)
            {
                int comptTrue = 0;
                // Stops at the first empty cell or block of a moving group, so comptTrue reaches
                // _nbCols only when the whole row holds settled blocks.
                for ( int x = 0; x < _nbCols; x++)
                {
                    if(_grille[x, y] != null && !_grille[x, y].Agregat.IsMoving)
                    {
                        comptTrue++;
                    }
                    else
                    {
                        break;
                    }
                }

                if(comptTrue == _nbCols)
                {
                    bool haveBlock = false;
                    // A full row that still contains a block of the falling piece is not cleared
                    // yet.
                    foreach(Block b in _tetraEnCours)
                    {
                        if(b.YGrille == y)
                        {
                            haveBlock = true;
                        }
                    }
                    if (!haveBlock)
                    {
                        supprimerLigne(y);
                        recursive = true;
                    }
                }
            }

            // Second pass, bottom-up: any block whose state reached Destroyed is finished off with
            // Detruire.
            for (int y = _nbLignes - 1; y >= 0; y--)
            {
                for (int x = 0; x < _nbCols; x++)
                {
                    if (_grille[x, y] != null && _grille[x, y].Etat == Block.BlockDestructionState.Destroyed)
                    {
                        _grille[x, y].Detruire();
                        recursive = true;
                    }
                }
            }

            // Any removal can leave blocks unsupported, so the groups are re-split and re-tested.
            if (recursive)
            {
                TestIfVerticalMove();
            }
        }

        /// <summary>
        /// Moves each block to the array cell named by its coordinates; scanning from the bottom
        /// row lets lower blocks, which fall first, vacate cells before higher blocks need them.
        /// </summary>
        private void RefreshGrid()
        {
            for (int y = _nbLignes - 1; y >= 0; y--)
            {
                for (int x = 0; x < _nbCols; x++)
                {
                    if (_grille[x, y] != null)
                    {
                        RefreshBlockGrid(_grille[x, y], x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Relocates one block. When the target cell is taken, the occupant is relocated first by
        /// the same rule, so a chain of moved blocks is resolved from its front.
        /// </summary>
        private void RefreshBlockGrid(Block block, int x, int y)
        {
            int bx = block.XGrille;
            int by = block.YGrille;

            if (bx != x || by != y)
            {

                // A block whose coordinates point outside the grid is left in its current cell.
                if (bx < Grille.NbCols && bx >= 0 && by < Grille.NbLignes && by >= 0)
                {
                    // If the occupant already sits at its own coordinates, the recursive call
                    // leaves it in place and the assignment below replaces it.
                    if (_grille[bx, by] != null)
                    {
                        RefreshBlockGrid(_grille[bx, by], bx, by);
                    }
                    _grille[bx, by] = block;
                    _grille[x, y] = null;
                }
            }
        }

        /// <summary>
        /// Drops empty Agregats, then replaces each remaining one with the groups returned by
        /// getAgregatsSplit.
        /// </summary>
        public void fusionSeparationAgregat()
        {
            // Indexes are collected in ascending order; removing from the last backwards keeps
            // earlier ones valid. Empties at 1 and 3 are removed as 3 then 1.
            int[] ids = new int[_agregats.Count];
            int nbids = -1;
            for(int i=0; i<_agregats.Count; i++)
            {
                if(_agregats[i].Blocks.Count == 0)
                {
                    ids[++nbids] = i;
                }
            }

            for(int i=nbids; i>= 0; i--)
            {
                _agregats.RemoveAt(ids[i]);
            }

            // A new list is built, so the groups produced by a split replace their source rather
            // than being appended to the list being iterated.
            List<Agregat> result = new List<Agregat>();
            foreach (Agregat a in _agregats)
            {
                List<Agregat> splited = a.getAgregatsSplit();
                result.AddRange(splited);
            }
            _agregats = result;
        }

        /// <summary>
        /// Destroys one row, marks everything above it with a downward speed, and updates score and
        /// level.
        /// </summary>
        private void supprimerLigne(int idLigne)
        {
            for (int x = 0; x < _nbCols; x++)
            {
                // Every cell is dereferenced, which relies on DeleteBlocks having checked that the
                // row is completely filled.
                _grille[x, idLigne].Detruire();
            }

            for (int y = idLigne - 1; y >= 0; y--)
            {
                for (int x = 0; x < _nbCols; x++)
                {
                    if (_grille[x, y] != null)
                    {
                        _grille[x, y].Speed = new Vector2(0, 0.1f);
                    }
                }
            }

            // The check comes before the add, so the level stops at exactly 15 (1 + 56 × 0.25).
            if(_level < 15)
            {
                _level += 0.25f;
            }
            _points += 100;
        }

        /// <summary>
        /// Starts by assuming every group falls, then stops each group that rests on the floor and
        /// everything held up through it.
        /// </summary>
        private void setMovingAgregats()
        {
            this._verticalMove = false;

            List<int> ids = new List<int>();
            foreach(Agregat a in _agregats)
            {
                a.IsMoving = true;
            }

            // Example: A touches the floor, B is held by A, and C by B; A stops,
            // stopAttachedAgregats stops B and then C. A group held only by a falling one keeps
            // falling.
            foreach(Agregat a in _agregats)
            {
                if(!ids.Contains(a.Id))
                {
                    if(a.PlusBasNiveau == NbLignes - 1)
                    {
                        a.IsMoving = false;
                        this.stopAttachedAgregats(a, ids);
                    }
                }
            }

            // The grid-level flag is true if any group is still falling after this pass.
            foreach(Agregat a in _agregats)
            {
                if(a.IsMoving)
                {
                    this._verticalMove = true;
                }
            }
        }

        /// <summary>
        /// Depth-first walk over the groups that list the given one among their holders. The shared
        /// ids list makes each group visited at most once per pass.
        /// </summary>
        private void stopAttachedAgregats(Agregat agregat, List<int> ids)
        {
            ids.Add(agregat.Id);
            foreach (Agregat a in _agregats)
            {
                
                if (a != agregat && !ids.Contains(a.Id))
                {
                    if(a.AgregatTenants.Contains(agregat))
                    {
                        a.IsMoving = false;
                        this.stopAttachedAgregats(a, ids);
                    }
                }
            }
        }

        /// <summary>
        /// Asks every landed group to recompute which groups hold it.
        /// </summary>
        internal void setAllAgregatsTenant()
        {
            foreach(Agregat a in _agregats)
            {
                a.getAgregatsTenant(this);
            }
        }

        /// <summary>
        /// Removes groups that have no blocks left.
        /// </summary>
        private void deleteAgregats()
        {
            List<Agregat> toDelete = new List<Agregat>();
            foreach (Agregat agregat in _agregats)
            {
                if (agregat.Blocks.Count == 0)
                {
                    toDelete.Add(agregat);
                }
            }

            // Removal is done after the enumeration, because removing from _agregats inside its
            // own foreach would throw.
            for (int i = 0; i < toDelete.Count; i++)
            {
                _agregats.Remove(toDelete[i]);
            }
        }

        /// <summary>
        /// Queues a one-row vertical push of the contiguous blocks starting at the given block:
        /// down into _moveRight, or up into _moveLeft.
        /// </summary>
        public void PushBlocksVertical(Block block, bool pushUnder, int nbCells)
        {
            int sens = pushUnder ? 1 : -1;

            int yreal = block.YGrille;

            // Walks along the column while cells are occupied. For example, with blocks in rows 5
            // to 7 and row 8 empty, pushing down from 5 queues 5, 6 and 7.
            while (_grille[block.XGrille, yreal] != null)
            {
                // The walk ends early at a block whose truncated Position.X differs from the
                // previous cell's, so a block drawn off that column is not part of the chain.
                if(yreal != block.YGrille && (yreal - sens >= 0 && yreal - sens < _nbLignes))
                {
                    if ((int)_grille[block.XGrille, yreal].Position.X != (int)_grille[block.XGrille, yreal - sens].Position.X)
                    {
                        break;
                    }
                }


                if (sens < 0)
                {
                    _moveLeft.Add(new Point(block.XGrille, yreal));
                }
                else if (sens > 0)
                {
                    _moveRight.Add(new Point(block.XGrille, yreal));
                }

                yreal += sens;
                // Reaching the grid edge with every cell occupied means the chain has nowhere to
                // go, so everything queued is discarded and no push starts.
                if (yreal < 0 || yreal >= _nbLignes)
                {
                    _moveLeft.Clear();
                    _moveRight.Clear();
                    break;
                }
            }

            // Starting the move is left to Update via the flag, and the blocks only animate once
            // it is set.
            if (_moveLeft.Count > 0 || _moveRight.Count > 0)
            {
                this._pushedVerticalMove = true;

                if (sens < 0)
                {
                    _moveLeft = (from o in _moveLeft
                                      orderby o.X
                                      select o).ToList();
                }
                else if (sens > 0)
                {
                    _moveRight = (from o in _moveRight
                                       orderby o.X descending
                                       select o).ToList();
                }
            }
        }

        /// <summary>
        /// Queues a one-column horizontal push of the contiguous blocks in the given block's row;
        /// the walk and the edge rule work as in PushBlocksVertical.
        /// </summary>
        public void PushBlocks(Block block, bool pushRight, int nbCells)
        {
            int sens = pushRight ? 1 : -1;

                int xreal = block.XGrille;

                while (_grille[xreal, block.YGrille] != null)
                {
                    // A block whose truncated Position.Y differs from its neighbour's, for
                    // instance one still falling, ends the chain.
                    if(xreal != block.XGrille && (xreal - sens >= 0 && xreal - sens < _nbCols))
                    {
                        if ((int)_grille[xreal, block.YGrille].Position.Y != (int)_grille[xreal - sens, block.YGrille].Position.Y)
                        {
                            break;
                        }
                    }

                    if (sens < 0)
                    {
                        _moveLeft.Add(new Point(xreal, block.YGrille));
                    }
                    else if (sens > 0)
                    {
                        _moveRight.Add(new Point(xreal, block.YGrille));
                    }

                    xreal += sens;
                    // A chain that would leave the grid cancels the whole push.
                    if(xreal < 0 || xreal >= _nbCols)
                    {
                        _moveLeft.Clear();
                        _moveRight.Clear();
                        break;
                    }
                }

                // The leading block comes first: ascending X for a left push and descending X for
                // a right push.
                if (_moveLeft.Count > 0 || _moveRight.Count > 0)
                {
                    this._pushedHorizontalMove = true;

                    if (sens < 0)
                    {
                        _moveLeft = (from o in _moveLeft
                                          orderby o.X
                                          select o).ToList();
                    }
                    else if (sens > 0)
                    {
                        _moveRight = (from o in _moveRight
                                           orderby o.X descending
                                           select o).ToList();
                    }

                    // Each moved cell and the cell it moves into are reserved in _pushedCells, so
                    // UpdateTetromino will not drop the falling piece into them until the push
                    // ends.
                    foreach (Point p in _moveLeft)
                    {
                        if (_pushedCells.Count == 0 || _pushedCells[_pushedCells.Count - 1] != p)
                        {
                            _pushedCells.Add(p);
                        }

                        _pushedCells.Add(new Point(p.X - 1, p.Y));
                    }

                    foreach (Point p in _moveRight)
                    {
                        if (_pushedCells.Count == 0 || _pushedCells[_pushedCells.Count - 1] != p)
                        {
                            _pushedCells.Add(p);
                        }

                        _pushedCells.Add(new Point(p.X + 1, p.Y));
                    }
                }
        }

        /// <summary>
        /// Queues a horizontal push only if the run of adjacent blocks does not touch the grid edge
        /// in the push direction.
        /// </summary>
        public void PushBlocksOld(Block block, bool pushRight, int nbCells)
        {
            bool limitGrid = false;
            int sens = pushRight ? 1 : -1;
            // GetLastLateralBlockLinked finds the end of the run, and the push is refused if the
            // cell beyond it lies outside the grid.
            if (sens == 1)
            {
                if (GetLastLateralBlockLinked(block, pushRight).XGrille + 1 >= _nbCols)
                {
                    limitGrid = true;
                }
            }
            else
            {
                if (GetLastLateralBlockLinked(block, pushRight).XGrille - 1 < 0)
                {
                    limitGrid = true;
                }
            }


            // The walk is bounded by the grid on both sides, because the edge was checked
            // beforehand.
            if (!limitGrid)
            {
                int xreal = block.XGrille;

                while (xreal >= 0 && xreal < _nbCols && _grille[xreal, block.YGrille] != null)
                {
                    // A block joins the chain only if it lies in the same drawn row and exactly
                    // one cell width further in the push direction: with _nbpx 32 pushing right, X
                    // must equal the previous X + 32.
                    if (xreal != block.XGrille && ((int)_grille[xreal, block.YGrille].Position.Y != (int)_grille[xreal - sens, block.YGrille].Position.Y
                        || (int)_grille[xreal, block.YGrille].Position.X != (int)_grille[xreal - sens, block.YGrille].Position.X + _nbpx * sens))
                    {
                        break;
                    }

                    if (sens < 0)
                    {
                        _moveLeft.Add(new Point(xreal, block.YGrille));
                    }
                    else if (sens > 0)
                    {
                        _moveRight.Add(new Point(xreal, block.YGrille));
                    }

                    xreal += sens;
                }

                // The leading block comes first, as in PushBlocks.
                if (sens < 0)
                {
                    _moveLeft = (from o in _moveLeft
                                      orderby o.X
                                      select o).ToList();
                }
                else if (sens > 0)
                {
                    _moveRight = (from o in _moveRight
                                       orderby o.X descending
                                       select o).ToList();
                }
            }
        }

        /// <summary>
        /// Follows occupied neighbours along the block's row and returns the last block before an
        /// empty cell or the grid edge. Each step starts from the neighbour's own XGrille/YGrille.
        /// </summary>
        private Block GetLastLateralBlockLinked(Block block, bool goRight)
        {
            if (goRight)
            {
                // The rightmost column has no neighbour to follow, so the block itself is the end
                // of the run.
                if (block.XGrille + 1 >= _nbCols)
                {
                    // on retourne le bloc complètement a droite
                    return block;
                }
                if (_grille[block.XGrille + 1, block.YGrille] != null)
                {
                    return GetLastLateralBlockLinked(_grille[block.XGrille + 1, block.YGrille], goRight);
                }
                return block;
            }
            else
            {
                if (block.XGrille - 1 < 0)
                {
                    // on retourne le bloc complètement a gauche
                    return block;
                }
                if (_grille[block.XGrille - 1, block.YGrille] != null)
                {
                    return GetLastLateralBlockLinked(_grille[block.XGrille - 1, block.YGrille], goRight);
                }
                return block;
            }
        }
    }
}
