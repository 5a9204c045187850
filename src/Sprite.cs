/*
 * Base type for drawable objects. It stores a texture, position, movement vectors, size and
 * animation counters. Update moves the position by Direction times Speed, component-wise, scaled
 * by elapsed milliseconds. Draw stretches the whole texture over Width by Height, with Position as
 * the top-left corner and Grille.YStartShift added vertically. Initialize resets the movement
 * state and the draw scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Tetris_n_Slash
{
    public class Sprite
    {
        #region Attributes
        private Texture2D _texture;
        /// <summary>
        /// Scale applied by subclasses to sheet frame sizes. Initialize sets it to 0.5.
        /// </summary>
        private float _coeffDraw;

        private int _numSprite;
        /// <summary>
        /// Milliseconds accumulated toward the next animation frame; subclasses reset it.
        /// </summary>
        private int _elapsedTime;

        private Vector2 _position;
        private Vector2 _direction;
        private Vector2 _speed;
        
        private int _width;
        private int _height;
        #endregion

        #region Properties
        public Texture2D Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }
        public float CoeffDraw
        {
            get { return _coeffDraw; }
            set { _coeffDraw = value; }
        }

        public virtual int NumSprite
        {
            get { return _numSprite; }
            set { _numSprite = value; }
        }
        public int ElapsedTime
        {
            get { return _elapsedTime; }
            set { _elapsedTime = value; }
        }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }
        public Vector2 Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        public Vector2 Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
        #endregion

        #region Methods
        #region Initialize
        public virtual void Initialize()
        {
            _position = Vector2.Zero;
            // Direction starts facing right, but Speed is zero, so nothing moves until Speed is
            // set.
            _direction = Vector2.UnitX;
            _speed = Vector2.Zero;

            _numSprite = 0;

            _coeffDraw = 0.5f;
        }
        #endregion

        #region LoadContent
        public virtual void LoadContent(ContentManager content, string assetName)
        {
            _texture = content.Load<Texture2D>(assetName);
        }
        #endregion

        #region Update
        public virtual void Update(GameTime gameTime)
        {
            // The product is component-wise. With Direction (1,0), Speed (0.2,0) and 16 ms, X
            // grows by 3.2 px and Y is unchanged.
            _position += _direction * _speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        }
        #endregion

        #region HandleInput
        public virtual void HandleInput(KeyboardState keyboardState, MouseState mouseState)
        {
            
        }
        #endregion

        #region Draw
        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The destination is Width by Height, so a texture whose size differs is stretched.
            spriteBatch.Draw(_texture, new Rectangle((int)_position.X, (int)_position.Y + Grille.YStartShift, _width, _height), Color.White);
        }
        #endregion
        #endregion
    }
}
