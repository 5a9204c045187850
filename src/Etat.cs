/*
 * Describes named states as parallel per-entry arrays of horizontal positions, widths and X/Y
 * offsets. Each state also has one shared row coordinate, one height and a display name. Static
 * factories build the fixed tables, and the constructor turns the given row coordinate into a
 * stored one by subtracting the height. Only DiffPosX and DiffPosY can be replaced after
 * construction.
 */
namespace Tetris_n_Slash
{
    class Etat
    {
        #region Properties
        int[] _posX;
        int _posY;
        int[] _tailleX;
        int _tailleY;
        int[] _diffPosX;
        int[] _diffPosY;
        string _nom;
        public int[] PosX { get { return _posX; } }
        public int PosY { get { return _posY; } }
        public int[] TailleX { get { return _tailleX; } }
        public int TailleY { get { return _tailleY; } }
        /// <summary>
        /// The offset arrays are held by reference, so replacing or editing them changes this
        /// instance directly.
        /// </summary>
        public int[] DiffPosX { get { return _diffPosX; } set { _diffPosX = value; } }
        public int[] DiffPosY { get { return _diffPosY; } set { _diffPosY = value; } }
        public string Nom { get { return _nom; } }
        #endregion
        #region Constructor
        public Etat(int[] posX, int posY, int[] tailleX, int tailleY, int[] diffPosX,int[] diffPosY, string nom)
        {
            _posX = posX;
            // Stance passes 194 and a height of 65, so PosY reads 129.
            _posY = posY - tailleY;
            _tailleX = tailleX;
            _tailleY = tailleY;
            _diffPosX = diffPosX;
            _diffPosY = diffPosY;
            _nom=nom;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Each call builds new arrays, so changing one returned instance's offsets does not affect
        /// later calls. Index i across posX, tailleX and diffPosX describes one entry. Here there
        /// are nine, and entry 4, for example, starts at 114 with width 48 and X offset -2.
        /// </summary>
        public static Etat Stance()
        {
            int[] posX = { 6, 60, 60, 114, 114, 168, 222, 277, 277 };
            int posY = 194;
            int[] tailleX = { 48, 48, 48, 48, 48, 48, 49, 48, 48 };
            int tailleY = 65;
            int[] diffPosX = { -3, -3, -3, -3, -2, -2, -3, -3, -3 };
            // new int[9] is zero-filled, so no entry has a vertical offset.
            int[] diffPosY = new int[9];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "STANCE");
        }
        public static Etat Run()
        {
            // Widths differ per entry while all entries share one height. Both offset arrays are
            // zero.
            int[] posX = { 6, 77, 144, 207, 277, 343 };
            int posY = 281;
            int[] tailleX = { 65, 61, 57, 64, 60, 58};
            int tailleY = 56;
            int[] diffPosX = new int[6];
            int[] diffPosY = new int[6];
            
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "RUN");
        }
        public static Etat JumpUp()
        {
            int[] posX = { 6, 65};
            int posY = 384;
            int[] tailleX = { 59, 58 };
            int tailleY = 73;
            int[] diffPosX = new int[2];
            int[] diffPosY = new int[2];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "JUMP UP");
        }
        public static Etat JumpDown()
        {
            // The first two entries share position 65 and width 58, so that span is listed twice.
            int[] posX = {65,65,129 };
            int posY = 384;
            int[] tailleX = {58,58,48 };
            int tailleY = 73;
            int[] diffPosX = new int[3];
            int[] diffPosY = new int[3];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "JUMP DOWN");
        }
        public static Etat TakingDamage()
        {
            int[] posX = { 6, 61, 111 };
            int posY = 485;
            int[] tailleX = { 49, 44, 50 };
            int tailleY = 72;
            int[] diffPosX = new int[3];
            int[] diffPosY = new int[3];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "TAKING DAMAGE");
        }
        public static Etat ComboEpee()
        {
            int[] posX = { 6, 68, 196, 292 };
            int posY = 601;
            int[] tailleX = { 56, 57, 90, 87 };
            int tailleY = 90;
            int[] diffPosX = new int[4];
            int[] diffPosY = new int[4];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "COMBO EPEE");
        }
        public static Etat ComboEpeeAir()
        {
            int[] posX = { 6, 82, 187};
            int posY = 1224;
            int[] tailleX = { 70, 98, 95 };
            int tailleY = 70;
            // Only the first entry is shifted, by 12 on X.
            int[] diffPosX = { 12,0,0 };
            int[] diffPosY = new int[3];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "COMBO AIR");
        }
        public static Etat FireBallMove()
        {
            int[] posX = { 9, 54, 99, 148, 205, 266};
            int posY = 800;
            int[] tailleX = {39,39,42,41,56,56 };
            int tailleY = 76;
            int[] diffPosX = { 2,2,1,1,-2,-5};
            // Every entry moves by -2 on Y, while the X offsets run from +2 down to -5.
            int[] diffPosY = {-2,-2,-2,-2,-2,-2};
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "FIREBALL MOVE");
        }
        public static Etat FireBall()
        {
            int[] posX = { 6,25, 58, 107, 181, 259, 333, 408};
            int posY = 859;
            int[] tailleX = { 8,20, 36, 58, 63, 61, 62, 56};
            int tailleY = 40;
            int[] diffPosX = new int[8];
            int[] diffPosY = new int[8];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "FIREBALL");
        }
        public static Etat PushQuick()
        {
            int[] posX = {6 ,60 ,148 ,234 };
            int posY = 1124;
            int[] tailleX = { 46,80, 79, 47};
            int tailleY = 70;
            int[] diffPosX = new int[8];
            int[] diffPosY = new int[8];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "PUSH QUICK");
        }
        public static Etat PushStrong()
        {
            // Positions 409 and 555 each appear twice, so the same span is reused at several
            // indices. Entries 4 and 5 are identical.
            int[] posX = { 409, 60, 115, 171, 555, 555, 342, 409 };
            int posY = 970;
            int[] tailleX = {45, 48, 50, 50, 66, 66, 65, 45 };
            int tailleY = 70;
            int[] diffPosX = new int[8];
            int[] diffPosY = new int[8];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "PUSH STRONG");
        }
        public static Etat PushUnder()
        {
            // All three entries are the same span: position 5, width 50.
            int[] posX = { 5, 5, 5};
            int posY = 965;
            int[] tailleX = { 50, 50, 50};
            int tailleY = 50;
            int[] diffPosX = new int[3];
            int[] diffPosY = new int[3];
            return new Etat(posX, posY, tailleX, tailleY, diffPosX, diffPosY, "PUSH UNDER");
        }
        #endregion

    }
}
