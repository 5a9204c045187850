/*
 * Drives the player character. Each Update reads the keyboard and picks an animation state from
 * Etat. It sets a direction and a speed, steps the animation every 100 ms, applies attack effects
 * to grid blocks, then moves the avatar by direction × speed × elapsed milliseconds.
 * changeSpriteBehavior runs on each frame step: it places attack hitboxes and ends finished
 * animations, so Update and it together decide the state. The grid wraps horizontally, so Draw and
 * the hitbox code both make a second copy shifted by the grid width (NbCols * Nbpx) when the
 * avatar crosses the left or right edge.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Tetris_n_Slash
{
    /// <summary>
    /// Player-controlled Personnage. Velocity is split in two: Direction holds the sign of each
    /// axis (+1, -1 or 0) and Speed holds the magnitude, and they are multiplied component-wise
    /// when the position is updated.
    /// </summary>
    class Avatar : Personnage
    {
        /// <summary>
        /// Keyboard state from the previous Update. Comparing against it turns a held key into a
        /// single press for jump, sword, push and push-under.
        /// </summary>
        KeyboardState _keyboardState;
        /// <summary>
        /// Set once a fireball has been spawned. While it is true, the O key cannot start another
        /// throw.
        /// </summary>
        public bool bouleLancee = false;

        /// <summary>
        /// Milliseconds since the last action started. Once it exceeds 5000, actions are allowed
        /// even while the grid is busy moving blocks.
        /// </summary>
        double elapsedTimeSinceAction;


        /// <summary>
        /// Uses a fixed skin path and sets the drawing scale applied to sprite offsets and
        /// hitboxes.
        /// </summary>
        public Avatar(int pvMax, int force, Vector2 pos, float coeffDraw)
            : base(pvMax, "Sasuke(3)", force, pos)
        {
            this.CoeffDraw = coeffDraw;
        }
        /// <summary>
        /// Sets a 30 × 42 sprite size and leaves CoeffDraw as the base class sets it.
        /// </summary>
        public Avatar(int pvMax, string cheminSkin, int force, Vector2 pos) : base(pvMax, cheminSkin, force, pos) { 
            this.TailleSpriteY = 42;
            this.TailleSpriteX = 30;
        }

        /// <summary>
        /// Empty override, so calling it has no effect on the avatar.
        /// </summary>
        public override void Mourir()
        {
        }

        /// <summary>
        /// Position.Y is treated as the feet: the destination Y subtracts the frame height
        /// (TailleY, scaled) before adding YStartShift. The source rectangle picks frame NumSprite
        /// from the current Etat's strip.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Facing right or standing still draws unflipped. A negative Direction.X uses the
            // flipped branch below.
            if (this.Direction.X >= 0)
            {
                spriteBatch.Draw(Texture, new Rectangle((int)Position.X + (int)(this.Etat.DiffPosX[NumSprite] * this.CoeffDraw), (int)Position.Y + (int)((this.Etat.DiffPosY[NumSprite] - this.Etat.TailleY) * this.CoeffDraw + Grille.YStartShift), this.Width, this.Height), new Rectangle(this.Etat.PosX[NumSprite], this.Etat.PosY, this.Etat.TailleX[NumSprite], this.Etat.TailleY), Color.White);
                // Horizontal wrap. Example: grid width 320 and Position.X = -10 draws a second
                // copy at 310, so the part hanging off the left edge shows on the right.
                if (Position.X < 0)
                {
                    spriteBatch.Draw(Texture, new Rectangle((int)(Grille.NbCols * Grille.Nbpx + Position.X) + (int)(this.Etat.DiffPosX[NumSprite] * this.CoeffDraw), (int)Position.Y + (int)((this.Etat.DiffPosY[NumSprite] - this.Etat.TailleY) * this.CoeffDraw + Grille.YStartShift), this.Width, this.Height), new Rectangle(this.Etat.PosX[NumSprite], this.Etat.PosY, this.Etat.TailleX[NumSprite], this.Etat.TailleY), Color.White);
                }
                else if (Position.X + Width > Grille.NbCols * Grille.Nbpx)
                {
                    spriteBatch.Draw(Texture, new Rectangle((int)(Position.X - Grille.NbCols * Grille.Nbpx) + (int)(this.Etat.DiffPosX[NumSprite] * this.CoeffDraw), (int)Position.Y + (int)((this.Etat.DiffPosY[NumSprite] - this.Etat.TailleY) * this.CoeffDraw + Grille.YStartShift), this.Width, this.Height), new Rectangle(this.Etat.PosX[NumSprite], this.Etat.PosY, this.Etat.TailleX[NumSprite], this.Etat.TailleY), Color.White);
                }
            }
            else
            {
                // When flipped, the sprite is shifted left by Width and back right by the scaled
                // first stance frame width. This keeps the body roughly in place when turning
                // around, whatever the current frame's width.
                int differenceGauche = (int)(Etat.Stance().TailleX[0] * this.CoeffDraw);
                spriteBatch.Draw(Texture, new Rectangle((int)Position.X - Width + differenceGauche + (int)(this.Etat.DiffPosX[NumSprite] * this.CoeffDraw), (int)Position.Y + (int)((this.Etat.DiffPosY[NumSprite] - this.Etat.TailleY) * this.CoeffDraw + Grille.YStartShift), this.Width, this.Height), new Rectangle(this.Etat.PosX[NumSprite], this.Etat.PosY, this.Etat.TailleX[NumSprite], this.Etat.TailleY), Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
                if (Position.X < 0)
                {
                    spriteBatch.Draw(Texture, new Rectangle((int)(Grille.NbCols * Grille.Nbpx + Position.X) - Width + differenceGauche + (int)(this.Etat.DiffPosX[NumSprite] * this.CoeffDraw), (int)Position.Y + (int)((this.Etat.DiffPosY[NumSprite] - this.Etat.TailleY) * this.CoeffDraw + Grille.YStartShift), this.Width, this.Height), new Rectangle(this.Etat.PosX[NumSprite], this.Etat.PosY, this.Etat.TailleX[NumSprite], this.Etat.TailleY), Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
                }
                else if (Position.X + Width > Grille.NbCols * Grille.Nbpx)
                {
                    spriteBatch.Draw(Texture, new Rectangle((int)(Position.X - Grille.NbCols * Grille.Nbpx) - Width + differenceGauche + (int)(this.Etat.DiffPosX[NumSprite] * this.CoeffDraw), (int)Position.Y + (int)((this.Etat.DiffPosY[NumSprite] - this.Etat.TailleY) * this.CoeffDraw + Grille.YStartShift), this.Width, this.Height), new Rectangle(this.Etat.PosX[NumSprite], this.Etat.PosY, this.Etat.TailleX[NumSprite], this.Etat.TailleY), Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
                }
            }
            base.Draw(spriteBatch, gameTime);
        }

        /// <summary>
        /// Fixed order per call: input, then action input, then timers and frame step, then
        /// per-state physics and attacks, then grid clamp and collision, then fall checks, then
        /// movement. Moving the position update earlier would apply speeds before collision has
        /// corrected them.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            // Holding Space asks the grid to speed up falling tetrominoes for as long as it is
            // held.
            if (keyboardState.IsKeyDown(Keys.Space))
            {
                Grille.Instance.tetroSpeedUp = true;
            }
            else if (keyboardState.IsKeyUp(Keys.Space))
            {
                Grille.Instance.tetroSpeedUp = false;
            }

            // Z/W and Q/A are accepted as pairs so the same physical keys work on AZERTY and
            // QWERTY layouts.
            if (keyboardState.IsKeyDown(Keys.Z) || keyboardState.IsKeyDown(Keys.W))
            {
                // Only a fresh press jumps, and any JUMP state is allowed, so a new press in
                // mid-air starts another jump. Direction.Y becomes -1 (up) and Speed.Y becomes
                // four times SpeedBase, while the horizontal components are kept.
                if (!_keyboardState.IsKeyDown(Keys.Z) && !_keyboardState.IsKeyDown(Keys.W) && (this.Etat.Nom == "STANCE" || this.Etat.Nom == "RUN" || this.Etat.Nom.StartsWith("JUMP"))) 
                {
                    this.Etat = Etat.JumpUp();
                    this.Direction = (this.Direction * Vector2.UnitX) - Vector2.UnitY;
                    this.Speed = this.Speed * Vector2.UnitX + Vector2.UnitY * this.SpeedBase * 4;
                }
            }
            // D moves right. From STANCE it first switches to RUN, then, in RUN or any JUMP state,
            // sets Direction.X to +1 and Speed.X to SpeedBase. The vertical components are kept.
            if (keyboardState.IsKeyDown(Keys.D))
            {
                if (this.Etat.Nom == "STANCE")
                {
                    this.Etat = Etat.Run();
                }
                if (this.Etat.Nom == "RUN" || this.Etat.Nom.StartsWith("JUMP"))
                {
                    this.Direction = ((this.Direction * Vector2.UnitY) + Vector2.UnitX);
                    this.Speed = (this.Speed * Vector2.UnitY) + (Vector2.UnitX * this.SpeedBase);
                    
                }
                
            }
            else if (keyboardState.IsKeyDown(Keys.Q) || keyboardState.IsKeyDown(Keys.A))
            {
                if (this.Etat.Nom == "STANCE")
                {
                    this.Etat = Etat.Run();
                }
                if (this.Etat.Nom == "RUN" || this.Etat.Nom.StartsWith("JUMP"))
                {
                    this.Direction = ((this.Direction * Vector2.UnitY) - Vector2.UnitX);
                    this.Speed = (this.Speed * Vector2.UnitY) + (Vector2.UnitX * this.SpeedBase);
                }
            }
            else if (keyboardState.IsKeyUp(Keys.D) || keyboardState.IsKeyUp(Keys.Q) || keyboardState.IsKeyUp(Keys.A))
            {
                if (this.Etat.Nom == "RUN")
                {
                    this.Etat = Etat.Stance();
                }
            }

            elapsedTimeSinceAction += gameTime.ElapsedGameTime.TotalMilliseconds;
            // Actions are blocked while the grid performs a pushed or vertical move, unless the
            // last action was more than 5 seconds ago. This keeps a new push or attack from
            // starting mid-move.
            if ((!Grille.Instance.PushedHorizontalMove && !Grille.Instance.PushedVerticalMove && !Grille.Instance.VerticalMove) || elapsedTimeSinceAction > 5000)
            {
                // Clearing BlocksHit before each attack lets every block be hit once per new
                // swing. A press resets the action timer even when the current state cannot
                // attack.
                if (keyboardState.IsKeyDown(Keys.I) && !_keyboardState.IsKeyDown(Keys.I))
                {
                    elapsedTimeSinceAction = 0;
                    if (this.Etat.Nom == "STANCE" || this.Etat.Nom == "RUN")
                    {
                        BlocksHit.Clear();
                        this.Etat = Etat.ComboEpee();
                    }
                    else if (this.Etat.Nom.StartsWith("JUMP"))
                    {
                        BlocksHit.Clear();
                        this.Etat = Etat.ComboEpeeAir();
                    }
                }
                // Not edge-triggered, but once the state becomes FIREBALL MOVE the STANCE/RUN
                // check fails, so holding O does not restart the throw.
                if (keyboardState.IsKeyDown(Keys.O))
                {
                    if (this.Etat.Nom == "STANCE" || this.Etat.Nom == "RUN")
                    {
                        if (!bouleLancee)
                        {
                            this.Etat = Etat.FireBallMove();
                            elapsedTimeSinceAction = 0;
                        }
                            
                    }
                }
                if (keyboardState.IsKeyDown(Keys.J) && !_keyboardState.IsKeyDown(Keys.J))
                {
                    if (this.Etat.Nom == "STANCE" || this.Etat.Nom == "RUN" || this.Etat.Nom.StartsWith("JUMP"))
                    {
                        BlocksHit.Clear();
                        this.Etat = Etat.PushQuick();
                        elapsedTimeSinceAction = 0;
                    }
                }
                if (keyboardState.IsKeyDown(Keys.S) && !_keyboardState.IsKeyDown(Keys.S))
                {
                    if (this.Etat.Nom == "STANCE" || this.Etat.Nom == "RUN")
                    {
                        BlocksHit.Clear();
                        this.Etat = Etat.PushUnder();
                        elapsedTimeSinceAction = 0;
                    }
                }
            }

            // Must be stored after every edge check above. Storing it earlier would make each
            // "fresh press" test compare the frame with itself and never fire.
            _keyboardState = keyboardState;

            // Capped below 600 so the fall timer cannot grow without bound. The fall-grace logic
            // near the end only compares it against 200 and 300.
            if (ElapsedTimeFall < 600)
            {
                ElapsedTimeFall += gameTime.ElapsedGameTime.Milliseconds;
            }
            ElapsedTime += gameTime.ElapsedGameTime.Milliseconds;

            // Frames advance about every 100 ms. changeSpriteBehavior may change state or hitboxes
            // on the new frame before the per-state code below runs.
            if (ElapsedTime > 100)
            {
                ElapsedTime = 0;

                NumSprite += 1;
                changeSpriteBehavior(NumSprite);
            }

            if (this.Etat.Nom == "RUN")
            {
                // A running avatar with nothing underneath starts falling at once, without the 200
                // ms grace that other states get further down.
                if (detectionVide())
                {
                    this.Etat = Etat.JumpDown();
                }
            }
            else if (this.Etat.Nom == "JUMP UP")
            {
                // Vertical speed decays by 1.15 each update and picks the frame. Example:
                // SpeedBase 0.1 gives a start of 0.4, which drops below 0.05 after about 15
                // updates, and the state then switches to JUMP DOWN on frame 2.
                NumSprite = 0;
                if (Speed.Y < 0.05)
                {
                    NumSprite = 2;
                    this.Etat = Etat.JumpDown();
                }
                else if (Speed.Y < 0.1)
                {
                    NumSprite = 1;

                }
                else if (Speed.Y < 0.2)
                {

                    NumSprite = 1;

                }

                Speed = new Vector2(Speed.X / 1.05f, Speed.Y / 1.15f);

            }
            else if (this.Etat.Nom == "JUMP DOWN")
            {
                // Frame 0 of a fall turns Direction.Y downward and sets Speed.Y to SpeedBase. A
                // frame counter one past the last frame (other than 2) is stepped back, so the
                // last frame holds instead of wrapping to 0 below.
                if (NumSprite == 0)
                {
                    this.Direction = (this.Direction * Vector2.UnitX) + Vector2.UnitY;
                    this.Speed = this.Speed * Vector2.UnitX + Vector2.UnitY * this.SpeedBase;
                }
                else if (NumSprite != 2 && NumSprite == this.Etat.PosX.Length)
                {
                    NumSprite--;
                }
                // Falling speed grows 1.5% per update and is capped at 0.2, while horizontal drift
                // decays the same way as in a jump.
                Speed = new Vector2(Speed.X / 1.05f, Speed.Y * 1.015f);
                if (Speed.Y > 0.2)
                {
                    Speed = new Vector2(Speed.X, 0.2f);
                }
            }

            else if (this.Etat.Nom == "TAKING DAMAGE")
            {

            }
            else if (this.Etat.Nom == "COMBO EPEE")
            {
                // Each block inside the sword hitbox takes 40 damage once per swing. BlocksHit
                // keeps a block from being hit again on later updates of the same attack.
                foreach (Block block in getCollidedBlocks(_hitBoxAttack))
                {
                    if (!BlocksHit.Contains(block))
                    {
                        BlocksHit.Add(block);
                        block.SubirDegats(40);
                    }
                }
                // The wrapped hitbox copy reaches blocks on the opposite side of the grid when the
                // avatar straddles an edge.
                if (_hitBoxAttackPortal != Rectangle.Empty)
                {
                    foreach (Block block in getCollidedBlocks(_hitBoxAttackPortal))
                    {
                        if (!BlocksHit.Contains(block))
                        {
                            BlocksHit.Add(block);
                            block.SubirDegats(40);
                        }
                    }
                }
                Speed = Vector2.Zero;
            }
            else if (this.Etat.Nom == "COMBO AIR")
            {
                foreach (Block block in getCollidedBlocks(_hitBoxAttack))
                {
                    if (!BlocksHit.Contains(block))
                    {
                        BlocksHit.Add(block);
                        block.SubirDegats(40);
                    }
                }
                if (_hitBoxAttackPortal != Rectangle.Empty)
                {
                    foreach (Block block in getCollidedBlocks(_hitBoxAttackPortal))
                    {
                        if (!BlocksHit.Contains(block))
                        {
                            BlocksHit.Add(block);
                            block.SubirDegats(40);
                        }
                    }
                }
                // An air combo drops any vertical direction and all speed, so the avatar hangs in
                // place until the state returns to JUMP DOWN.
                Direction = Direction * Vector2.UnitX;
                Speed = Vector2.Zero;
            }
            else if (this.Etat.Nom == "FIREBALL MOVE")
            {
                Speed = Vector2.Zero;
            }
            else if (this.Etat.Nom == "PUSH QUICK")
            {
                // A quick push acts only once per attack: the first block found is pushed one step
                // toward the facing side. The wrapped hitbox is tried only when the main one finds
                // nothing.
                if (BlocksHit.Count == 0)
                {
                    List<Block> blocks = getCollidedBlocks(_hitBoxAttack);
                    if (blocks.Count == 0 && _hitBoxAttackPortal != Rectangle.Empty)
                    {
                        blocks = getCollidedBlocks(_hitBoxAttackPortal);
                    }
                    if (blocks.Count != 0)
                    {
                        Block block = blocks[0];
                        BlocksHit.Add(block);
                        Grille.Instance.PushBlocks(block, Direction.X > 0, 1);
                    }
                }
                    
                Speed = Vector2.Zero;
            }
            else if (this.Etat.Nom == "PUSH UNDER")
            {
                if (BlocksHit.Count == 0)
                {
                    List<Block> blocks = getCollidedBlocks(_hitBoxAttack);
                    if (blocks.Count == 0 && _hitBoxAttackPortal != Rectangle.Empty)
                    {
                        blocks = getCollidedBlocks(_hitBoxAttackPortal);
                    }

                    if (blocks.Count != 0)
                    {
                        Block block = blocks[0];
                        BlocksHit.Add(block);
                        // Pushes the first block found vertically by one, with the direction flag
                        // set to true.
                        Grille.Instance.PushBlocksVertical(block, true, 1);
                    }
                }
                Speed = Vector2.Zero;
            }
            else if (this.Etat.Nom == "PUSH STRONG")
            {
                // Only records touched blocks in BlocksHit. No damage or push is applied here.
                foreach (Block block in getCollidedBlocks(_hitBoxAttack))
                {
                    if (!BlocksHit.Contains(block))
                    {
                        BlocksHit.Add(block);
                    }
                }
                Speed = Vector2.Zero;
            }
            // Wraps the animation back to frame 0 once the counter passes the current state's
            // frame count.
            if (NumSprite >= this.Etat.PosX.Length)
            {
                NumSprite = 0;
            }
            forcerDansGrille();
            // Grid clamp and collision run after the state logic. A second collision pass runs for
            // the wrapped copy only while the avatar is in the portal.
            collision(false);
            if (_isInPortal)
            {
                collision(true);
            }
            // Fall grace for non-jumping states: after about 200 ms over empty space the avatar
            // switches to JUMP DOWN and the timer is parked at 300. A later empty-space check
            // finding 300 or more resets it to 0, restarting the grace period.
            if (detectionVide() && !this.Etat.Nom.StartsWith("JUMP") && this.Etat.Nom != "COMBO AIR")
            {
                if (ElapsedTimeFall >= 300)
                {
                    ElapsedTimeFall = 0;
                }
                else if (ElapsedTimeFall > 200)
                {
                    this.Etat = Etat.JumpDown();
                    ElapsedTimeFall = 300;
                }
            }
            if (this.Etat.Nom == "STANCE")
            {
                // Finds the grid cell under the avatar. Example: Nbpx 32 and Position (100, 200)
                // give cell (3, 6), so cell (3, 7) below is checked. The column is clamped into
                // range because the avatar can sit partly outside the grid while wrapping.
                int caseI = (int)(Position.X / Grille.Nbpx);
                int caseJ = (int)(Position.Y / Grille.Nbpx);
                if (caseI < 0)
                {
                    caseI = 0;
                }
                else if (caseI >= Grille.NbCols)
                {
                    caseI = Grille.NbCols - 1;
                }
                // Standing on a block that is not moving stops all motion. On a moving aggregate,
                // the speed is left unchanged.
                if (caseJ < Grille.NbLignes - 1 && Grille.Instance.Tableau[caseI, caseJ + 1] != null && !Grille.Instance.Tableau[caseI, caseJ + 1].Agregat.IsMoving)
                {
                    this.Speed = Vector2.Zero;
                }
            }
            // Component-wise product: a Direction of (-1, 0) and a Speed of (0.2, 0.3) over 16 ms
            // move the avatar 3.2 px left and not at all vertically.
            Position += Direction * Speed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        /// <summary>
        /// Called on each 100 ms frame step with the new frame index. It places or clears
        /// _hitBoxAttack on chosen frames and returns finished animations to STANCE (or JUMP DOWN
        /// after an air combo).
        /// </summary>
        private void changeSpriteBehavior(int NumSprite)
        {
            if (this.Etat.Nom == "JUMP DOWN")
            {
                //nothing                
            }
            else if (this.Etat.Nom == "TAKING DAMAGE")
            {
                if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.Stance();
                }
            }
            else if (this.Etat.Nom == "COMBO EPEE")
            {
                if (NumSprite == 2)
                {
                    // Hitboxes are built above the feet. Example: Width 60, Height 84 and Position
                    // (100, 300) give a sword box of (130, 216, 30, 63), on the right half of the
                    // sprite.
                    _hitBoxAttack = new Rectangle((int)(Position.X + Width / 2), (int)(Position.Y - Height), Width / 2, (int)(Height * 0.75f));
                }
                else if (NumSprite == 3)
                {
                    _hitBoxAttack = Rectangle.Empty;
                }
                else if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.Stance();
                }
            }
            else if (this.Etat.Nom == "COMBO AIR")
            {
                if (NumSprite == 1)
                {
                    _hitBoxAttack = new Rectangle((int)(Position.X + Width / 2), (int)(Position.Y - Height), Width / 2, Height);
                }
                else if (NumSprite == 2)
                {
                    _hitBoxAttack = Rectangle.Empty;
                }
                else if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.JumpDown();
                }
            }
            else if (this.Etat.Nom == "FIREBALL MOVE")
            {
                if (!bouleLancee)
                {
                    // The fireball spawns from frame 4 on, only once per throw. It starts 14 px
                    // right of the avatar, or of the portal position while in the portal, travels
                    // in the current Direction, and is drawn at 2.5 times the avatar's scale.
                    if (NumSprite >= 4)
                    {
                        if (_isInPortal)
                        {
                            Game1.sprites.Add(new FireBall(this.NomSprite, Force, new Vector2(PositionPortal.X + 14f, PositionPortal.Y), this.Direction, this.TailleSpriteX, this.TailleSpriteY, this.CoeffDraw * 2.5f));
                        }
                        else
                        {
                            Game1.sprites.Add(new FireBall(this.NomSprite, Force, new Vector2(Position.X + 14f, Position.Y), this.Direction, this.TailleSpriteX, this.TailleSpriteY, this.CoeffDraw * 2.5f));
                        }
                        bouleLancee = true;
                    }
                }
                if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.Stance();
                }
            }
            else if (this.Etat.Nom == "PUSH QUICK")
            {
                if (NumSprite == 1)
                {
                    _hitBoxAttack = new Rectangle((int)(Position.X + Width / 2), (int)(Position.Y - 0.7 * Height), Width / 2, Height / 4);
                }
                else if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.Stance();
                }
            }
            else if (this.Etat.Nom == "PUSH UNDER")
            {
                if (NumSprite == 1)
                {
                    _hitBoxAttack = new Rectangle((int)Position.X, (int)Position.Y, Width, Height / 4);
                }
                else if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.Stance();
                }
            }
            else if (this.Etat.Nom == "PUSH STRONG")
            {
                if (NumSprite == 3)
                {
                    _hitBoxAttack = new Rectangle((int)(Position.X+Width/2), (int)(Position.Y - 0.75 * Height) ,Width, Height/5);
                }
                else if (NumSprite >= this.Etat.PosX.Length)
                {
                    this.Etat = Etat.Stance();
                }
            }
            // Hitboxes are built for facing right. When facing left, a box to the right of
            // Position.X is moved left by the current frame's scaled width to mirror it.
            if (this.Direction.X < 0)
            {
                if (_hitBoxAttack.X > this.Position.X && _hitBoxAttack != Rectangle.Empty)
                {
                    int difference = (int)(this.Etat.TailleX[NumSprite] * this.CoeffDraw);
                    _hitBoxAttack.X -= difference;
                }
                
            }
            // Builds the wrapped copy of the hitbox when the avatar's left half or right edge
            // crosses the grid border. The early returns keep the copy, which is cleared
            // otherwise.
            if (Position.X - Width /2 < 0 && _hitBoxAttack != Rectangle.Empty)
            {
                _hitBoxAttackPortal = new Rectangle(_hitBoxAttack.X + Grille.NbCols * Grille.Nbpx, _hitBoxAttack.Y, _hitBoxAttack.Width, _hitBoxAttack.Height);
                return;
            }
            else if (Position.X + Width > Grille.NbCols * Grille.Nbpx && _hitBoxAttack != Rectangle.Empty)
            {
                _hitBoxAttackPortal = new Rectangle(_hitBoxAttack.X - Grille.NbCols * Grille.Nbpx, _hitBoxAttack.Y, _hitBoxAttack.Width, _hitBoxAttack.Height);
                return;
            }
            _hitBoxAttackPortal = Rectangle.Empty;
        }
    }
}
