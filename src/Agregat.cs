/*
 * Groups grid blocks into connected pieces that share a name, and lets pieces resting on one
 * another merge. getAgregatsTenant records the aggregates found in the cell just below this one's
 * blocks. Update then absorbs those with the same NomBlock and recomputes the lowest row.
 * getAgregatsSplit breaks the block list back into 4-connected groups, each wrapped in a new
 * Agregat. The list constructor and addBlocksFromAgregat reset each moved block's Agregat
 * back-reference, while Add does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Tetris_n_Slash
{
    class Agregat
    {
        #region Attributs
        string _nomBlock; 
        /// <summary>
        /// Counter shared by all instances; each constructor call, including those made inside
        /// getAgregatsSplit, takes the next id.
        /// </summary>
        static int _NEXT_ID = 0;
        int _id;
        List<Block> _blocks;
        /// <summary>
        /// Filled by getAgregatsTenant; Update only merges the entries whose NomBlock matches this
        /// one's.
        /// </summary>
        List<Agregat> _agregatTenants;
        /// <summary>
        /// Largest YGrille among the blocks, or 0 when there are none.
        /// </summary>
        int _plusBasNiveau;
        bool _previousIsMoving;
        bool _isMoving;
        #endregion
        #region Properties
        public string NomBlock { get { return _nomBlock; } }
        public int Id { get { return _id; } }
        public List<Block> Blocks { get { return _blocks; } set { _blocks = value; } }
        internal List<Agregat> AgregatTenants { get { return _agregatTenants; } }
        public int PlusBasNiveau { get { return _plusBasNiveau; } }
        public bool IsMoving { get { return _isMoving; } set { _isMoving = value; } }
        #endregion
        #region Constructor
        public Agregat(string nomBlock)
        {
            _id = _NEXT_ID++;
            _nomBlock = nomBlock;
            _blocks = new List<Block>();
            _agregatTenants = new List<Agregat>();
            _isMoving = false;
            _previousIsMoving = _isMoving;
            _plusBasNiveau = 0;
        }
        /// <summary>
        /// Keeps the given list itself rather than a copy, and points every block in it at this
        /// instance.
        /// </summary>
        public Agregat(string nomBlock, List<Block> blocks):this(nomBlock)
        {
            _blocks = blocks;
            foreach(Block block in _blocks)
            {
                block.Agregat = this;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Expects getAgregatsTenant to have filled the tenant list first. Merged tenants stay in
        /// the list but are left with no blocks.
        /// </summary>
        public void Update(Grille grille)
        {
            foreach(Agregat agregatTenant in _agregatTenants)
            {
                if(agregatTenant.NomBlock==_nomBlock)
                {
                    addBlocksFromAgregat(agregatTenant);
                }
                
            }
            getPlusBasNiveau();
        }
        public void UpdateBlocks(double gameTimeFixe, Grille grille)
        {
        }
        /// <summary>
        /// Checks the cell at YGrille + 1 under each block, skipping the last row and cells held by
        /// this aggregate's own blocks. When the aggregate below already lists this one, its list
        /// is copied over this one's, discarding what was gathered so far.
        /// </summary>
        public void getAgregatsTenant(Grille grille)
        {
            foreach(Block block in _blocks)
            {
                if(block.YGrille+1<Grille.NbLignes)
                {
                    if(grille.Tableau[block.XGrille, block.YGrille + 1] != null)
                    {
                        if (!_blocks.Contains(grille.Tableau[block.XGrille, block.YGrille + 1]))
                        {
                            if (!this._agregatTenants.Contains(grille.Tableau[block.XGrille, block.YGrille + 1].Agregat))
                            {
                                if (grille.Tableau[block.XGrille, block.YGrille + 1].Agregat._agregatTenants.Contains(this))
                                {
                                    this._agregatTenants = grille.Tableau[block.XGrille, block.YGrille + 1].Agregat._agregatTenants.ToList();
                                }
                                else
                                {
                                    this._agregatTenants.Add(grille.Tableau[block.XGrille, block.YGrille + 1].Agregat);
                                }
                                
                            }   
                        }   
                    }                   
                }
            }  
        }
        /// <summary>
        /// The bound i is read once, before any block moves. The source list is emptied only after
        /// the loop, so the indexes stay valid while copying.
        /// </summary>
        void addBlocksFromAgregat(Agregat agregatTenant)
        {
            for (int i = agregatTenant.Blocks.Count, j = 0; j< i; j++)
            {
                agregatTenant.Blocks[j].Agregat=this;
                Blocks.Add(agregatTenant.Blocks[j]);
            }
            agregatTenant.Blocks.RemoveRange(0,agregatTenant.Blocks.Count);
        }

        /// <summary>
        /// Example: blocks at (0,0), (0,1) and (2,1) give two aggregates, {(0,0),(0,1)} and
        /// {(2,1)}, because diagonal or gapped cells are not linked. Each new aggregate gets a
        /// fresh id and takes over its blocks' back-references. This aggregate's own list is left
        /// unchanged.
        /// </summary>
        internal List<Agregat> getAgregatsSplit()
        {
            List<Agregat> agregatsSplit = new List<Agregat>();
            bool blockAgregat;
            List<Block> blockGroup;

            foreach (Block block in _blocks)
            {
                blockAgregat= false;
                foreach(Agregat agregat in agregatsSplit)
                {
                    if(agregat._blocks.Contains(block))
                    {
                        blockAgregat=true;
                    }
                }
                if(!blockAgregat)
                {
                    blockGroup= new List<Block>();
                    blockGroup.Add(block);
                    this.getChainBlocks(block,blockGroup,0);
                    agregatsSplit.Add(new Agregat(this._nomBlock, blockGroup));
                }
            }
            return agregatsSplit;
        }

        /// <summary>
        /// Breadth-first fill that uses listB as the queue, with indice as b's position in it. Each
        /// call appends unlisted blocks directly above, below, left or right of b, then recurses on
        /// the next queued block. From (0,0) with (0,1) present, (0,1) is added and indice 1 is
        /// processed. Nothing new is added, so indice 2 reaches the count and true returns.
        /// </summary>
        bool getChainBlocks(Block b, List<Block> listB, int indice)
        {
            bool resultat = false;
            if (_blocks == listB)
            {
                return true;
            }

            else
            {
                foreach (Block block in _blocks)
                {

                    if (!listB.Contains(block))
                    {
                        if ((block.XGrille == b.XGrille) && (block.YGrille == (b.YGrille+1)))
                        {
                            listB.Add(block);
                        }
                        else if ((block.XGrille == b.XGrille) && (block.YGrille == (b.YGrille-1)))
                        {
                            listB.Add(block);
                        }
                        else if ((block.XGrille == (b.XGrille+1)) && (block.YGrille == (b.YGrille)))
                        {
                            listB.Add(block);
                        }
                        else if ((block.XGrille == (b.XGrille-1)) && (block.YGrille == (b.YGrille)))
                        {
                            listB.Add(block);
                        }
                    }                       
                }
                if ( ( indice = indice + 1) >= listB.Count )
                {
                    return true;
                }
                else
                {

                    if (getChainBlocks(listB[indice], listB, indice))
                    {
                        resultat = true;
                    }                    
                }
                
                
            }
            return resultat;
        }

        


        public void getPlusBasNiveau()
        {
            // Resetting first keeps a stale maximum from surviving removed blocks.
            _plusBasNiveau = 0;
            foreach(Block block in _blocks)
            {
                if (block.YGrille>this._plusBasNiveau)
                {
                    _plusBasNiveau=block.YGrille;
                }
            }
        }
        
        /// <summary>
        /// Leaves block.Agregat untouched, so the caller keeps the back-reference consistent.
        /// </summary>
        internal void Add(Block block)
        {
            this._blocks.Add(block);
        }


        #endregion
    }
}
