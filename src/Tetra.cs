/*
 * Defines each tetromino orientation as four cell offsets inside a bounding box of NbCols columns
 * by NbLignes rows, plus a name and a path string. One static factory per orientation builds a
 * fresh instance, and getRandom picks a shape and then one of its orientations. Offsets are
 * (column, row) counted from (0,0). For example, I0 stacks four cells in column 0 over rows 0 to 3
 * inside a 1 by 4 box.
 */
using Microsoft.Xna.Framework;

namespace Tetris_n_Slash
{
    class Tetra
    {
        #region Attributs
        string _nom;
        /// <summary>
        /// Offsets in cells, with X as the column and Y as the row. In each factory, every offset
        /// lies inside the NbCols by NbLignes box, and both axes start at 0.
        /// </summary>
        Vector2 _block1;
        Vector2 _block2;
        Vector2 _block3;
        Vector2 _block4;  
        /// <summary>
        /// Each factory passes the same letter here as for the name.
        /// </summary>
        string _chemin;
        int _nbCols;
        int _nbLignes;
        #endregion
        #region Properties
        public string Nom { get { return _nom; } }
        public Vector2 Block1 { get { return _block1; } set { _block1 = value; } }
        public Vector2 Block2 { get { return _block2; } set { _block2 = value; } }
        public Vector2 Block3 { get { return _block3; } set { _block3 = value; } }
        public Vector2 Block4 { get { return _block4; } set { _block4 = value; } }
        
        public string Chemin { get { return _chemin; } set { _chemin = value; } }
        /// <summary>
        /// Width and height of the bounding box in cells. Turned orientations swap the two values,
        /// e.g. J0 is 2 by 3 and J1 is 3 by 2.
        /// </summary>
        public int NbCols { get { return _nbCols; } set { _nbCols = value; } }
        public int NbLignes { get { return _nbLignes; } set { _nbLignes = value; } }
        #endregion
        #region Constructeur
        public Tetra(string nom, Vector2 block1, Vector2 block2, Vector2 block3, Vector2 block4, string chemin, int nb_Cols, int nb_Lignes)
        {
            _nom = nom;
            _block1 = block1;
            _block2 = block2;
            _block3 = block3;
            _block4 = block4;            
            _chemin = chemin;
            _nbCols = nb_Cols;
            _nbLignes = nb_Lignes;
        }
        #endregion
        #region Methodes
        /// <summary>
        /// The shape is picked first with equal odds, then an orientation within it, so
        /// orientations of shapes with fewer variants are likelier. O comes up 1 time in 7, each I,
        /// S or Z orientation 1 in 14, and each J, L or T orientation 1 in 28.
        /// </summary>
        public static Tetra getRandom()
        {
            // A new Random is created on every call.
            System.Random random = new System.Random();

            switch (random.Next(7))
            {
                case 0: return Tetra.O();
                case 1:
                    switch (random.Next(2))
                    {
                        case 0: return Tetra.I0();
                        case 1: return Tetra.I1();
                    }
                    break;
                case 2:
                    switch (random.Next(2))
                    {
                        case 0: return Tetra.S0();
                        case 1: return Tetra.S1();
                    }
                    break;
                case 3:
                    switch (random.Next(4))
                    {
                        case 0: return Tetra.J0();
                        case 1: return Tetra.J1();
                        case 2: return Tetra.J2();
                        case 3: return Tetra.J3();
                    }
                    break;
                case 4:
                    switch (random.Next(4))
                    {
                        case 0: return Tetra.L0();
                        case 1: return Tetra.L1();
                        case 2: return Tetra.L2();
                        case 3: return Tetra.L3();
                    }
                    break;
                case 5:
                    switch (random.Next(4))
                    {
                        case 0: return Tetra.T0();
                        case 1: return Tetra.T1();
                        case 2: return Tetra.T2();
                        case 3: return Tetra.T3();
                    }
                    break;
                case 6:
                    switch (random.Next(2))
                    {
                        case 0: return Tetra.Z0();
                        case 1: return Tetra.Z1();
                    }
                    break;
                // The default and the final return are not reached, because Next(7) and each inner
                // Next(n) only return values the cases cover. They give every path a result.
                default: return Tetra.O();                
            }
            return Tetra.O();
        }

        /// <summary>
        /// Vertical I: one column and four rows.
        /// </summary>
        public static Tetra I0()
        {
            return new Tetra("I",new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, 2), new Vector2(0, 3), "I", 1, 4);
        }
        public static Tetra I1()
        {
            return new Tetra("I", new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(3, 0), "I", 4, 1);
        }
        /// <summary>
        /// Orientations of one shape keep the same letter. As the box turns, NbCols and NbLignes
        /// swap.
        /// </summary>
        public static Tetra J0()
        {
            return new Tetra("J",new Vector2(1, 0), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2), "J", 2, 3);
        }
        public static Tetra J1()
        {
            return new Tetra("J",new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(2, 1), "J", 3, 2);
        }
        public static Tetra J2()
        {
            return new Tetra("J",new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(0, 2), "J", 2, 3);
        }
        public static Tetra J3()
        {
            return new Tetra("J",new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(2, 1), "J", 3, 2);
        }
        public static Tetra L0()
        {
            return new Tetra("L",new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, 2), new Vector2(1, 2), "L",2 ,3);
        }
        public static Tetra L1()
        {
            return new Tetra("L",new Vector2(0, 1), new Vector2(1, 1), new Vector2(2, 1), new Vector2(2, 0), "L",3 ,2);
        }
        public static Tetra L2()
        {
            return new Tetra("L",new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(1, 2), "L",2 ,3);
        }
        public static Tetra L3()
        {
            return new Tetra("L",new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(2, 0), "L",3 ,2);
        }
        public static Tetra S0()
        {
            return new Tetra("S",new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 2), "S", 2, 3);
        }
        public static Tetra S1()
        {
            return new Tetra("S",new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(2, 1), "S",3 ,2);
        }
        public static Tetra Z0()
        {
            return new Tetra("Z",new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 2), "Z",2 ,3);
        }
        public static Tetra Z1()
        {
            return new Tetra("Z",new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(2, 0), "Z",3 ,2);
        }
        /// <summary>
        /// The only orientation of the square, which getRandom returns without an inner choice.
        /// </summary>
        public static Tetra O()
        {
            return new Tetra("O",new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), "O", 2, 2);
        }
        /// <summary>
        /// The lone cell sits at column 0, row 1, beside the middle of the three-cell stack in
        /// column 1.
        /// </summary>
        public static Tetra T0()
        {
            return new Tetra("T",new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(1, 2), "T",2 ,3);
        }
        public static Tetra T1()
        {
            return new Tetra("T",new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0), new Vector2(1, 1), "T", 3, 2);
        }
        public static Tetra T2()
        {
            return new Tetra("T",new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 2), "T",2 ,3);
        }
        public static Tetra T3()
        {
            return new Tetra("T",new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(2, 1), "T", 3, 2);
        }
        #endregion
    }
}
