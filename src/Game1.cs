/*
 * Runs a falling-block game where the player moves a ninja avatar instead of the pieces. The
 * constructor reads a high-score list from a text file. Each Update reads the keyboard and mouse.
 * A click on Play rebuilds the board and avatar. While playing, Update spawns a random piece after
 * a one-second wait whenever none is falling, and advances the grid, the avatar and the fireballs.
 * At game over it records the score and rewrites the file. Draw always renders the grid, side
 * panels, ranking, Play button and key help, and adds the avatar and sprites while playing or a
 * score popup after a game over.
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
using Microsoft.Xna.Framework.Input.Touch;
using System.IO;

namespace Tetris_n_Slash
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Set in the constructor to the same manager as Content, so it exists before LoadContent
        /// runs and can be reached through the class.
        /// </summary>
        public static ContentManager ContentStatic;

        /// <summary>
        /// A 1x1 white pixel created in LoadContent and null before that; every rectangle, border
        /// and line here is drawn by stretching it and tinting it with a colour.
        /// </summary>
        public static Texture2D baseTexture;
        Texture2D keys;
        Texture2D title;

        SpriteFont font;
        SpriteFont fontBig;
        SpriteFont fontBigger;

        /// <summary>
        /// Vertical shifts for whole screen blocks: the key-help image with its labels and lines,
        /// the ranking title and rows, and the three description lines.
        /// </summary>
        int keysOffsetY = 400;
        int rankingOffsetY = 10;
        int descriptionOffsetY = 300;

        /// <summary>
        /// Screen rectangles in pixels; buttonPlay is both drawn and used in Update to hit-test
        /// mouse clicks.
        /// </summary>
        Rectangle gameOverPopUp;
        Rectangle buttonPlay;
        Rectangle rankingRect;

        Grille grille;
        Avatar avatar;
        /// <summary>
        /// Only FireBall entries are advanced and removed in Update; InitializeGame replaces the
        /// list with an empty one.
        /// </summary>
        public static List<Sprite> sprites;

        /// <summary>
        /// Starts false, so nothing moves until Play is clicked, though the grid is still drawn.
        /// </summary>
        bool playing;

        /// <summary>
        /// Accumulates milliseconds only while no piece is falling; a new piece spawns once it
        /// passes newTetraSpanTime.
        /// </summary>
        double newTetraElapsedTime;
        double newTetraSpanTime = 1000;

        /// <summary>
        /// Re-sorted into descending order after every change, so the first five entries are the
        /// top five shown.
        /// </summary>
        List<int> scores;

        KeyboardState keyboardState;
        MouseState mouseState;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            ContentStatic = Content;

            // Called here so grille and avatar exist before the first Draw; their content is
            // loaded later by LoadContentGame.
            InitializeGame();

            gameOverPopUp = new Rectangle(20, 250, 290, 180);
            buttonPlay = new Rectangle(450, 200, 150, 75);
            rankingRect = new Rectangle(410, 0, 230, 185);

            scores = new List<int>();
            // The path is relative to the working directory. Every line must parse as an integer,
            // or int.Parse throws, and that includes blank lines; an empty file leaves the list
            // empty.
            string fileName = "Content/scores.txt";
            string line;
            StreamReader file = new StreamReader(fileName);
            while ((line = file.ReadLine()) != null)
            {
                scores.Add(int.Parse(line));
            }
            file.Close();
            // Sorting ascending then reversing gives descending order, e.g. 300, 1200, 50 becomes
            // 50, 300, 1200 and then 1200, 300, 50.
            scores.Sort();
            scores.Reverse();
        }

        private void InitializeGame()
        {
            // Replaces the grid, avatar and sprite list with fresh objects that have no content
            // yet, so LoadContentGame must follow before they are updated or drawn.
            grille = new Grille(10, 20, 33);
            avatar = new Avatar(100, 100, new Vector2(20, 100), 0.45f);
            sprites = new List<Sprite>();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            graphics.IsFullScreen = false;
            // Sets a 720x700 window; ApplyChanges makes the size take effect before
            // base.Initialize runs.
            graphics.PreferredBackBufferWidth = 720;
            graphics.PreferredBackBufferHeight = 700;
            graphics.ApplyChanges();

            IsMouseVisible = true;
            Window.AllowUserResizing = false;

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            baseTexture = new Texture2D(GraphicsDevice, 1, 1);
            // Pure white, so the colour passed at draw time becomes the drawn colour unchanged.
            baseTexture.SetData(new[] { Color.White });

            keys = Content.Load<Texture2D>("keys");

            font = Content.Load<SpriteFont>("Arial");
            fontBig = Content.Load<SpriteFont>("ArialBig");
            fontBigger = Content.Load<SpriteFont>("ArialBigger");


            LoadContentGame();
        }

        private void LoadContentGame()
        {
            grille.LoadContent(Content);
            avatar.LoadContent(Content);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            //Garder en memoire le clavier
            keyboardState = Keyboard.GetState();

            //Quitter
            if (keyboardState.IsKeyDown(Keys.Escape))
            {
                Exit();
            }

            //Garder une memoire de la souris

            mouseState = Mouse.GetState();

            // This tests whether the button is held, not a press transition. Holding it over Play
            // rebuilds the game on every frame. A click mid-game discards the running game without
            // recording its score.
            if (mouseState.LeftButton == ButtonState.Pressed && buttonPlay.Contains(new Point(mouseState.X, mouseState.Y)))
            {
                playing = false;

                InitializeGame();
                LoadContentGame();

                playing = true;
            }


            if (playing)
            {

                // Spawn delay: at about 16.7 ms per frame the total passes 1000 after about 60
                // frames, and it is then reset to 0.
                if (grille.TetraEnCours.Count == 0)
                {
                    newTetraElapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (newTetraElapsedTime > newTetraSpanTime)
                    {
                        newTetraElapsedTime = 0;
                        grille.newTetramino(Tetra.getRandom(), Content);
                    }
                }

                grille.Update(gameTime);

                avatar.Update(gameTime);

                // Finished sprites are collected first and removed after the loop, because
                // removing from sprites inside its own foreach would break the enumerator.
                List<Sprite> spritesToRemove = new List<Sprite>();

                foreach (Sprite sprite in sprites)
                {
                    // A true return from FireBall.Update marks the fireball for removal and clears
                    // avatar.bouleLancee.
                    if (sprite is FireBall && ((FireBall)sprite).Update(gameTime))
                    {
                        spritesToRemove.Add(sprite);
                        avatar.bouleLancee = false;
                    }
                }

                foreach (Sprite sprite in spritesToRemove)
                {
                    sprites.Remove(sprite);
                }
                spritesToRemove.Clear();

                // Setting playing to false stops later updates, so this block runs once per game.
                // The new score is inserted and the list re-sorted. FileMode.Create truncates the
                // file, which is then rewritten with every score, not just the top five, at the
                // same path read at startup.
                if (grille.GameOver)
                {
                    playing = false;

                    scores.Add(grille.Points);

                    scores.Sort();
                    scores.Reverse();

                    FileStream fichiertexte = new FileStream(Content.RootDirectory + "/scores.txt", FileMode.Create);
                    StreamWriter writer = new StreamWriter(fichiertexte);
                    for (int i = 0; i < scores.Count; i++)
                    {
                        writer.WriteLine(scores[i]);
                    }
                    writer.Close();
                    writer.Dispose();
                    fichiertexte.Close();
                    fichiertexte.Dispose();
                }

            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Later draws cover earlier ones, so the side panels drawn after the grid cover
            // anything past its right or bottom edge.
            GraphicsDevice.Clear(Color.White);

            spriteBatch.Begin();

            grille.Draw(spriteBatch, gameTime);

            if (playing)
            {
                avatar.Draw(spriteBatch, gameTime);

                foreach (Sprite sprite in sprites)
                {
                    sprite.Draw(spriteBatch, gameTime);
                }
            }
            else if(grille.GameOver)
            {
                spriteBatch.Draw(baseTexture, gameOverPopUp, Color.Black);

                // Inset by 5 pixels on each side, so the black rectangle behind shows as a 5-pixel
                // border.
                spriteBatch.Draw(baseTexture, new Rectangle(gameOverPopUp.X + 5, gameOverPopUp.Y + 5, gameOverPopUp.Width - 5 - 5, gameOverPopUp.Height - 5 - 5), new Color(0.63f, 0.75f, 0.95f));

                spriteBatch.DrawString(fontBigger, "Game Over", new Vector2(gameOverPopUp.X + 70, gameOverPopUp.Y + 20), Color.Black);

                spriteBatch.DrawString(fontBig, "Score:", new Vector2(gameOverPopUp.X + 10, gameOverPopUp.Y + 80), Color.Black);
                // Centres the number on x = popup.X + 150 by subtracting half its measured width;
                // text 40 pixels wide starts at 20 + 150 - 20 = 150.
                spriteBatch.DrawString(fontBig, grille.Points.ToString(), new Vector2(gameOverPopUp.X + 150 - fontBig.MeasureString(grille.Points.ToString()).X / 2f, gameOverPopUp.Y + 80), Color.Black);

                spriteBatch.DrawString(fontBig, "Level:", new Vector2(gameOverPopUp.X + 10, gameOverPopUp.Y + 130), Color.Black);
                spriteBatch.DrawString(fontBig, ((int)grille.Level).ToString(), new Vector2(gameOverPopUp.X + 150 - fontBig.MeasureString(((int)grille.Level).ToString()).X / 2f, gameOverPopUp.Y + 130), Color.Black);

            }

                

            spriteBatch.DrawString(font, "Level " + (int)grille.Level, new Vector2(5, 5), Color.Black);
            spriteBatch.DrawString(fontBig, "" + grille.Points, new Vector2(150, 5), Color.Black);

            // The grid spans NbCols * Nbpx pixels across and NbLignes * Nbpx down, starting at
            // YStartShift. These draws add a top line, a right panel and a bottom panel, then
            // 10-pixel black borders along the right and bottom edges.
            spriteBatch.Draw(baseTexture, new Rectangle(0, Grille.YStartShift, Grille.NbCols * Grille.Nbpx, 1), new Color(0f, 0f, 0f, 1));
            spriteBatch.Draw(baseTexture, new Rectangle(Grille.NbCols * Grille.Nbpx, 0, 400, 1000 + Grille.YStartShift), new Color(0.43f, 0.55f, 0.75f, 1));
            spriteBatch.Draw(baseTexture, new Rectangle(0, Grille.NbLignes * Grille.Nbpx + Grille.YStartShift, 1000, 1000), new Color(0.43f, 0.55f, 0.75f, 1));

            spriteBatch.Draw(baseTexture, new Rectangle(Grille.NbCols * Grille.Nbpx, 0, 10, Grille.NbLignes * Grille.Nbpx + Grille.YStartShift + 10), new Color(0f, 0f, 0f, 1));
            spriteBatch.Draw(baseTexture, new Rectangle(0, Grille.NbLignes * Grille.Nbpx + Grille.YStartShift, Grille.NbCols * Grille.Nbpx, 10), new Color(0f, 0f, 0f, 1));

            spriteBatch.Draw(baseTexture, rankingRect, Color.Black);
            spriteBatch.Draw(baseTexture, new Rectangle(rankingRect.X + 5, rankingRect.Y + 5, rankingRect.Width - 5 - 5, rankingRect.Height - 5 - 5), new Color(0.63f, 0.75f, 0.95f));

            spriteBatch.DrawString(fontBigger, "High Scores", new Vector2(445, rankingOffsetY), Color.Black);
            // Shows at most five rows, and fewer when fewer scores exist. Row i sits at
            // rankingOffsetY + 40 + i * 25, so the third row is at 10 + 40 + 50 = 100. Each score
            // is centred on x = 523.
            for (int i = 0; i < scores.Count && i < 5; i++)
            {
                Vector2 v = new Vector2(523 - fontBig.MeasureString(scores[i] + "").X / 2f, rankingOffsetY + 40 + i * 25);
                spriteBatch.DrawString(fontBig, scores[i] + "", v, Color.Black);
                spriteBatch.DrawString(fontBig, (i+1) + ".", new Vector2(rankingRect.X + 10, v.Y), Color.Black);
            }

            // Four nested rectangles, inset by 0, 5, 10 and 13 pixels, form a double border around
            // the button face; the outer one matches the hit-test rectangle exactly.
            spriteBatch.Draw(baseTexture, buttonPlay, Color.Black);
            spriteBatch.Draw(baseTexture, new Rectangle(buttonPlay.X + 5, buttonPlay.Y + 5, buttonPlay.Width - 10, buttonPlay.Height - 10), new Color(0.95f, 0.9f, 0.73f));
            spriteBatch.Draw(baseTexture, new Rectangle(buttonPlay.X + 10, buttonPlay.Y + 10, buttonPlay.Width - 20, buttonPlay.Height - 20), Color.Black);
            spriteBatch.Draw(baseTexture, new Rectangle(buttonPlay.X + 13, buttonPlay.Y + 13, buttonPlay.Width - 26, buttonPlay.Height - 26), new Color(0.9f, 0.86f, 0.57f));
            // The label starts 30% across and 25% down: x = 450 + 45 = 495, y = 200 + 18.75.
            spriteBatch.DrawString(fontBigger, "Play", new Vector2(buttonPlay.X + buttonPlay.Width * 0.3f, buttonPlay.Y + buttonPlay.Height * 0.25f), Color.Black);

            spriteBatch.DrawString(font, "In this Tetris, you can't move the blocks", new Vector2(360, descriptionOffsetY), Color.Black);
            spriteBatch.DrawString(font, "directly, so grab your keyboard and", new Vector2(360, descriptionOffsetY + 25), Color.Black);
            spriteBatch.DrawString(font, "move the ninja!", new Vector2(360, descriptionOffsetY + 50), Color.Black);

            // Each DrawLine below joins a text label to its spot on this 380x170 image, which is
            // placed at (340, 50 + keysOffsetY).
            spriteBatch.Draw(keys, new Rectangle(340, 50 + keysOffsetY, 380, 170), Color.White);

            DrawLine(spriteBatch, new Vector2(380, 45 + keysOffsetY), new Vector2(395, 127 + keysOffsetY), Color.White);
            DrawLine(spriteBatch, new Vector2(525, 45 + keysOffsetY), new Vector2(470, 127 + keysOffsetY), Color.White);

            DrawLine(spriteBatch, new Vector2(415, 20 + keysOffsetY), new Vector2(425, 97 + keysOffsetY), Color.White);
            DrawLine(spriteBatch, new Vector2(650, 32 + keysOffsetY), new Vector2(585, 97 + keysOffsetY), Color.White);

            DrawLine(spriteBatch, new Vector2(430, 150 + keysOffsetY), new Vector2(380, 250 + keysOffsetY), Color.White);
            DrawLine(spriteBatch, new Vector2(557, 150 + keysOffsetY), new Vector2(550, 250 + keysOffsetY), Color.White);
            DrawLine(spriteBatch, new Vector2(600, 125 + keysOffsetY), new Vector2(650, 250 + keysOffsetY), Color.White);

            DrawLine(spriteBatch, new Vector2(520, 200 + keysOffsetY), new Vector2(510, 225 + keysOffsetY), Color.White);


            spriteBatch.DrawString(font, "A/Q: Move Left", new Vector2(350, 25 + keysOffsetY), Color.Black);
            spriteBatch.DrawString(font, "D: Move Right", new Vector2(500, 25 + keysOffsetY), Color.Black);
            spriteBatch.DrawString(font, "W/Z: Jump", new Vector2(400, 0 + keysOffsetY), Color.Black);

            spriteBatch.DrawString(font, "S: Push Under", new Vector2(350, 250 + keysOffsetY), Color.Black);
            spriteBatch.DrawString(font, "J: Push Side", new Vector2(490, 250 + keysOffsetY), Color.Black);

            spriteBatch.DrawString(font, "I: Hit", new Vector2(650, 12+ keysOffsetY), Color.Black);
            spriteBatch.DrawString(font, "O: Fireball", new Vector2(620, 250 + keysOffsetY), Color.Black);

            spriteBatch.DrawString(font, "Space: Speed Up Blocks", new Vector2(400, 225 + keysOffsetY), Color.Black);

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws a 1-pixel-high stretch of the white pixel whose length is the distance between the
        /// points. It is rotated by the edge angle about its top-left corner, which is placed at
        /// start. For start (380, 445) and end (395, 527), edge is (15, 82), length about 83.4
        /// truncated to 83, and angle atan2(82, 15) about 1.39 radians. Lines shorter than one
        /// pixel truncate to zero length and draw nothing.
        /// </summary>
        void DrawLine(SpriteBatch sb, Vector2 start, Vector2 end, Color color)
        {
            Vector2 edge = end - start;
            float angle = (float)Math.Atan2(edge.Y, edge.X);

            sb.Draw(baseTexture,
                new Rectangle(// rectangle defines shape of line and position of start of line
                    (int)start.X,
                    (int)start.Y,
                    (int)edge.Length(), //sb will strech the texture to fill this rectangle
                    1), //width of line, change this to make thicker line
                null,
                color, //colour of line
                angle,     //angle of line (calulated above)
                new Vector2(0, 0), // point in line about which to rotate
                SpriteEffects.None,
                0);
        }


    }
}
