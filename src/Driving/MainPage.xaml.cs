/*
 * A timer calls GameLoop every 33 ms, which either renders the playfield or copies a title,
 * instruction, win or lose picture into Render. In play, key state steers Camera, World draws sky
 * and ground from the lookup tables built here, and Sprites are drawn farthest first after a
 * distance sort. Mouse clicks step GameState from title to instructions to a round set up by
 * New_Level. One timer counts the round clock down each second, and another removes the blur
 * effect after thirty seconds. Counters and item checks go onto the HUD shown in img2, and the
 * scene shows in img1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Windows.Threading;
using AllegroNET;
using BlueRoseGames.Helpers.Keyboard;

namespace Driving
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// HUD picture shown in img2; GameLoop draws the digit and check-mark blits over it every
        /// frame.
        /// </summary>
        private BITMAP BackBuffer;
        /// <summary>
        /// 640x280 frame that World, the sprites and the full-screen pictures are all drawn into
        /// before it is shown in img1.
        /// </summary>
        private BITMAP Render;
        private BITMAP bmpNumbers;
        private BITMAP bmpCheck;
        private BITMAP bmpSplash;
        private BITMAP bmpInstructions;
        private BITMAP bmpWin;
        private BITMAP bmpWin2;
        private BITMAP bmpLose;
        /// <summary>
        /// Angles here are integers in 0..3959, with 3960 units to a full turn, so each table is
        /// indexed directly by an Angle value.
        /// </summary>
        private float[] SinTable = new float[3960];
        private float[] CosTable = new float[3960];
        private float[] RCosTable = new float[3960];
        /// <summary>
        /// BuildTables fills only entries 0..99; the array is handed to World along with the trig
        /// tables.
        /// </summary>
        private float[] ViewHeight = new float[3960];
        /// <summary>
        /// Sprite images indexed by Object.Index: 0..7 are the _0 images of eight kinds, 8..15 and
        /// 16..23 the same kinds' _1 and _2 images, and 24 the bubble.
        /// </summary>
        private List<BITMAP> bmpStores = new List<BITMAP>();
        private Random random = new Random();
        private World TheWorld = new World();
        /// <summary>
        /// Holds MaxTrees + 1 = 724 objects. New_Level assigns roles by slot, but SortObjects
        /// reorders the list every frame, so after the first frame a slot number says nothing about
        /// what an object is.
        /// </summary>
        private List<Object> Sprites = new List<Object>();
        /// <summary>
        /// The player's view: Pos.x and Pos.z on a 0..2048 ground, y as eye height kept in 14..100,
        /// Angle in table units and Vel.x as forward speed.
        /// </summary>
        private Object Camera = new Object();
        private KeyHandler Keys;
        private DirectionalBlurEffect BlurFX = new DirectionalBlurEffect();
        private DispatcherTimer GameLoopTimer;
        private DispatcherTimer SecondClick;
        private DispatcherTimer HighClicker;

        /// <summary>
        /// Step added to BlurFX.Angle each frame; its sign flips when the angle leaves 0..360, so
        /// the blur direction swings back and forth.
        /// </summary>
        private int AngleCounter = 2;
        /// <summary>
        /// Highest Sprites index; the sprite loops run to MaxTrees inclusive.
        /// </summary>
        private int MaxTrees = 723;
        /// <summary>
        /// One per small mushroom in slots 1..99; the large one in slot 0 sets GotMega instead of
        /// counting here.
        /// </summary>
        private int ShroomsLeft = 99;
        /// <summary>
        /// Matches the 21 bubbles placed in slots 105..125.
        /// </summary>
        private int BubblesLeft = 21;
        /// <summary>
        /// Round clock counted down by SecondsEvent; the large mushroom, flower, pipe and duckie
        /// pickups each add a minute.
        /// </summary>
        private int Minutes = 5;
        private int Seconds = 59;
        private bool GotMega = false;
        private bool GotPipe = false;
        private bool GotDuckie = false;
        private bool GotFlower = false;
        /// <summary>
        /// True while the camera stands on the ground; steering, throttle and jump are read only
        /// while it holds, so none of them work in the air.
        /// </summary>
        private bool OkToJump = true;
        private int GameState = (int)GameModes.MODE_TITLE;  

        /// <summary>
        /// Loads every picture, builds the tables, allocates all sprite objects and starts only the
        /// frame timer; the round itself is laid out later by New_Level, after the title and
        /// instruction clicks.
        /// </summary>
        public MainPage()
        {
            this.MouseLeftButtonUp += new MouseButtonEventHandler(MainPage_MouseUp);
            InitializeComponent();
            Keys = new KeyHandler(this);

            Render = Allegro.create_bitmap(640, 280, true);
            BackBuffer = Allegro.LoadBitmap("/Driving;component/data/hud.jpg");
            bmpNumbers = Allegro.LoadBitmap("/Driving;component/data/nombers.png");
            bmpCheck = Allegro.LoadBitmap("/Driving;component/data/check.png");
            bmpSplash = Allegro.LoadBitmap("/Driving;component/data/splash.jpg");
            bmpInstructions = Allegro.LoadBitmap("/Driving;component/data/instructions.jpg");
            bmpWin = Allegro.LoadBitmap("/Driving;component/data/win.jpg");
            bmpWin2 = Allegro.LoadBitmap("/Driving;component/data/win2.jpg");
            bmpLose = Allegro.LoadBitmap("/Driving;component/data/loose.jpg");
            
            // Entries are created by Add and then replaced by index, so this load order fixes the
            // Index values used by New_Level and the pickup switch: 0 morel0, 1 keepout, 2
            // flower1, 3 bong, 4 duckie, 5 pipe, 6 tree2, 7 tree1.
            bmpStores.Add(new BITMAP());
            bmpStores[0] = Allegro.LoadBitmap("/Driving;component/data/morel0_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[1] = Allegro.LoadBitmap("/Driving;component/data/keepout_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[2] = Allegro.LoadBitmap("/Driving;component/data/flower1_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[3] = Allegro.LoadBitmap("/Driving;component/data/bong_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[4] = Allegro.LoadBitmap("/Driving;component/data/duckie_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[5] = Allegro.LoadBitmap("/Driving;component/data/pipe_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[6] = Allegro.LoadBitmap("/Driving;component/data/tree2_0.png");
            bmpStores.Add(new BITMAP());
            bmpStores[7] = Allegro.LoadBitmap("/Driving;component/data/tree1_0.png");

            // Second set, each kind exactly 8 past its first image, matching Index1 = Index + 8.
            bmpStores.Add(new BITMAP());
            bmpStores[8] = Allegro.LoadBitmap("/Driving;component/data/morel0_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[9] = Allegro.LoadBitmap("/Driving;component/data/keepout_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[10] = Allegro.LoadBitmap("/Driving;component/data/flower1_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[11] = Allegro.LoadBitmap("/Driving;component/data/bong_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[12] = Allegro.LoadBitmap("/Driving;component/data/duckie_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[13] = Allegro.LoadBitmap("/Driving;component/data/pipe_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[14] = Allegro.LoadBitmap("/Driving;component/data/tree2_1.png");
            bmpStores.Add(new BITMAP());
            bmpStores[15] = Allegro.LoadBitmap("/Driving;component/data/tree1_1.png");

            // Third set at Index + 16, matching Index2.
            bmpStores.Add(new BITMAP());
            bmpStores[16] = Allegro.LoadBitmap("/Driving;component/data/morel0_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[17] = Allegro.LoadBitmap("/Driving;component/data/keepout_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[18] = Allegro.LoadBitmap("/Driving;component/data/flower1_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[19] = Allegro.LoadBitmap("/Driving;component/data/bong_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[20] = Allegro.LoadBitmap("/Driving;component/data/duckie_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[21] = Allegro.LoadBitmap("/Driving;component/data/pipe_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[22] = Allegro.LoadBitmap("/Driving;component/data/tree2_2.png");
            bmpStores.Add(new BITMAP());
            bmpStores[23] = Allegro.LoadBitmap("/Driving;component/data/tree1_2.png");
            bmpStores.Add(new BITMAP());
            // Index 24 has a single image, so bubbles set Index1 and Index2 to 24 as well.
            bmpStores[24] = Allegro.LoadBitmap("/Driving;component/data/bubble.png");

            // Start at the centre of the 0..2048 ground.
            Camera.Pos.x = Camera.Pos.z = 1024;
            GameState = (int)GameModes.MODE_TITLE;
            // The objects must exist before New_Level, which writes fields of every slot up to
            // MaxTrees without adding any.
            for (int i = 0; i < MaxTrees + 1; i++)
            {
                Sprites.Add(new Object());
            }
            // Tables are filled before World and the sprites receive them, and World is given
            // these same arrays rather than its own.
            BuildTables();
            TheWorld.LoadSky("/Driving;component/data/Sky00.png");
            TheWorld.LoadFloor("/Driving;component/data/floor0.png", "/Driving;component/data/maptest.jpg");
            TheWorld.CosTable = CosTable;
            TheWorld.SinTable = SinTable;
            TheWorld.RCosTable = RCosTable;
            TheWorld.ViewHeight = ViewHeight;

            // Only this timer runs from construction on, so the title and end screens are redrawn
            // even with no round in progress.
            GameLoopTimer = new DispatcherTimer();
            GameLoopTimer.Tick += GameLoop;
            GameLoopTimer.Interval = TimeSpan.FromMilliseconds(33);
            GameLoopTimer.Start();

            // Started by New_Level; SecondsEvent ignores ticks outside MODE_GAME.
            SecondClick = new DispatcherTimer();
            SecondClick.Tick += SecondsEvent;
            SecondClick.Interval = TimeSpan.FromSeconds(1);

            // Started by the Index 3 pickup; HighEvent stops it on its first tick.
            HighClicker = new DispatcherTimer();
            HighClicker.Tick += HighEvent;
            HighClicker.Interval = TimeSpan.FromSeconds(30);
            
        }
        /// <summary>
        /// Ends the blur by removing the effect from img1, and stops the timer so it fires once per
        /// pickup.
        /// </summary>
        void HighEvent(object sender, EventArgs e)
        {
            HighClicker.Stop();
            img1.Effect = null; 
        }
        /// <summary>
        /// Counts down one second per tick. Example: at 0:00 the next tick makes Seconds -1, so it
        /// becomes 59 and Minutes -1, which ends the round as MODE_WIN if the pipe was collected
        /// and MODE_DEAD otherwise.
        /// </summary>
        void SecondsEvent(object sender, EventArgs e)
        {
            if (GameState != (int)GameModes.MODE_GAME)
                return;
            Seconds -= 1;
            if (Seconds < 0)
            {
                Seconds = 59;
                Minutes -= 1;
                if (Minutes < 0)
                {
                    if (GotPipe == true) 
                    {
                        GameState = (int)GameModes.MODE_WIN;
                    }
                    else
                    {
                        GameState = (int)GameModes.MODE_DEAD;
                    }
                }
            }
        }
        /// <summary>
        /// One frame. Outside MODE_GAME it only copies the matching picture into Render and shows
        /// both images; in MODE_GAME it reads input, moves the camera, draws sky, ground and
        /// sprites, handles pickups and redraws the HUD, in that order.
        /// </summary>
        void GameLoop(object sender, EventArgs e)
        {
            // Gravity of 0.4 per frame runs in every state; in play the floor clamp below catches
            // it.
            Camera.YVelocity -= 0.4f;
            // Keeps the fall speed from growing without end while the floor clamp holds y at 14:
            // from rest it reaches -100 after about 250 frames and is reset to zero.
            if (Camera.YVelocity < -100.0f) Camera.YVelocity = 0.0f;
            if (GameState == (int)GameModes.MODE_GAME)
            {
                if (OkToJump == true)
                {
                    if (Keys.IsKeyPressed(Key.J))
                    {
                        // At 20 units a frame a full turn takes 198 frames; the wrap keeps Angle
                        // inside the 0..3959 table range.
                        Camera.Angle += 20;
                        if (Camera.Angle >= 3960)
                        {
                            Camera.Angle -= 3960;
                        }
                    }
                    if (Keys.IsKeyPressed(Key.L))
                    {
                        Camera.Angle -= 20;
                        if (Camera.Angle < 0)
                        {
                            Camera.Angle += 3960;
                        }
                    }
                    if (Keys.IsKeyPressed(Key.I))
                    {
                        Camera.Vel.x += 0.2f;
                        if (Camera.Vel.x > Camera.MaxVelocity)
                        {
                            Camera.Vel.x = Camera.MaxVelocity;
                        }
                    }
                    else if (Keys.IsKeyPressed(Key.K))
                    {
                        Camera.Vel.x -= 0.2f;
                        if (Camera.Vel.x < -(Camera.MaxVelocity >> 1))
                        {
                            Camera.Vel.x = -(Camera.MaxVelocity >> 1);
                        }
                    }
                    else
                    {
                        // With neither key held, speed decays by 0.09 a frame toward zero from
                        // either side and is clamped so it cannot overshoot; a speed of exactly
                        // zero takes the else branch and is clamped straight back to zero.
                        if (Camera.Vel.x > 0.0f)
                        {
                            Camera.Vel.x -= 0.09f;
                            if (Camera.Vel.x < 0.0f)
                            {
                                Camera.Vel.x = 0.0f;
                            }
                        }
                        else
                        {
                            Camera.Vel.x += 0.09f;
                            if (Camera.Vel.x > 0.0f)
                            {
                                Camera.Vel.x = 0.0f;
                            }
                        }
                    }
                    // Jump sets an upward speed of 7 and locks input until Camera.y is back at the
                    // floor.
                    if (Keys.IsKeyPressed(Key.A))
                    {
                        Camera.YVelocity = 7;
                        OkToJump = false;
                    }
                }
                // Forward motion at heading Angle: x follows cos and z follows -sin. Example:
                // Angle 990 is a quarter turn, cos about 0 and sin 1, so speed 2 moves z by -2 and
                // leaves x alone.
                float stepX;
                float stepZ = -Camera.Vel.x * SinTable[Camera.Angle];
                stepX = Camera.Vel.x * CosTable[Camera.Angle];

                Camera.Pos.x += stepX;
                Camera.Pos.z += stepZ;
                // Each edge test adds the step again to the already moved position, so the clamp
                // fires when the next step would leave 0..2048. Reaching any edge after the large
                // mushroom is taken and every small one collected wins as MODE_WIN2.
                if (Camera.Pos.x + stepX > 2048)
                {
                    Camera.Pos.x = 2048;
                    if (GotMega == true)
                        if (ShroomsLeft < 1)
                            GameState = (int)GameModes.MODE_WIN2;
                }
                if(Camera.Pos.z + stepZ > 2048) 
                {
                    Camera.Pos.z = 2048;
                    if (GotMega == true)
                        if (ShroomsLeft < 1)
                            GameState = (int)GameModes.MODE_WIN2;
                }
                if(Camera.Pos.x + stepX < 0) 
                {
                    Camera.Pos.x = 0;
                    if (GotMega == true)
                        if (ShroomsLeft < 1)
                            GameState = (int)GameModes.MODE_WIN2;
                }
                if(Camera.Pos.z + stepZ < 0) 
                {
                    Camera.Pos.z = 0;
                    if (GotMega == true)
                        if (ShroomsLeft < 1)
                            GameState = (int)GameModes.MODE_WIN2;
                }
                // YVelocity is truncated toward zero when added, so a speed between -1 and 1
                // leaves y unchanged.
                Camera.y += (int)Camera.YVelocity;
                // 14 is the ground eye height; landing here re-enables input.
                if (Camera.y < 14)
                {
                    Camera.y = 14;
                    OkToJump = true;
                }
                if (Camera.y > 100)
                {
                    Camera.y = 100;
                }
                // Sky, ground and the sprite draws below all use the same position, angle and eye
                // height y + 10, so they share one projection.
                TheWorld.DrawSky(Render, Camera.Pos.x, Camera.Pos.z, Camera.y + 10, Camera.Angle, 100);
                TheWorld.DrawGround(Render, Camera.Pos.x, Camera.Pos.z, Camera.y + 10, Camera.Angle, 100);

                // The blur angle advances every frame even while img1 has no effect; it only shows
                // after the Index 3 pickup.
                BlurFX.Angle += AngleCounter;
                if (BlurFX.Angle > 360 || BlurFX.Angle < 0)
                    AngleCounter = -AngleCounter;
                // Move runs for every sprite before distances are taken; dist is a Manhattan
                // distance, |dx| + |dz|, used both for pickups and for draw order.
                for (int i = 0; i < MaxTrees + 1; i++)
                {
                    Sprites[i].Move();
                    Sprites[i].dist = Math.Abs(Camera.Pos.x - Sprites[i].Pos.x) + Math.Abs(Camera.Pos.z - Sprites[i].Pos.z);
                }
                // Only the first 126 list entries are tested. The list is still in the previous
                // frame's sorted order, so these are the objects nearest at that sort, not slots
                // 0..125 as New_Level laid them out; the switch tells them apart by Index.
                for (int i = 0; i < 126; i++)
                {
                    // A pickup needs a distance under 20 and Exists still set; clearing Exists
                    // keeps each object from counting twice.
                    if (Sprites[i].dist < 20 && Sprites[i].Exists != 0)
                    {
                        switch (Sprites[i].Index)
                        {
                            case 24:
                                BubblesLeft -= 1;
                                Sprites[i].Exists = 0;
                                break;
                            // Index 0 serves both mushroom sizes: Height above 100 is the large
                            // one from slot 0 (Height 250), while slots 1..99 get heights 32..69
                            // and count down ShroomsLeft.
                            case 0:
                                if (Sprites[i].Height > 100)
                                {
                                    GotMega = true;
                                    Sprites[i].Exists = 0;
                                    Minutes += 1;
                                }
                                else
                                {
                                    ShroomsLeft -= 1;
                                    Sprites[i].Exists = 0;
                                }
                                break;
                            case 2:
                                Sprites[i].Exists = 0;
                                Minutes += 1;
                                GotFlower = true;
                                break;
                            case 5:
                                Sprites[i].Exists = 0;
                                GotPipe = true;
                                Minutes += 1;
                                break;
                            case 4:
                                Sprites[i].Exists = 0;
                                Minutes += 1;
                                GotDuckie = true;
                                break;
                            // Index 3 turns on the blur for the next thirty seconds and adds no
                            // time.
                            case 3:
                                Sprites[i].Exists = 0;
                                img1.Effect = BlurFX;
                                HighClicker.Start();
                                break;
                            // Index 1, the fixed object beside the start, has no action and is
                            // never removed; tree indexes 6 and 7 match no case.
                            case 1:
                                break;
                        }
                    }
                }
                // Sorts ascending by dist, then draws from the far end down so nearer sprites
                // paint over farther ones.
                SortObjects(0, MaxTrees);
                for (int i = MaxTrees; i > -1; i--)
                {
                    // Only sprites within 400 angle units of the heading, about 36 degrees either
                    // side, are drawn.
                    if (find_angle_cam(Camera, Sprites[i]) < 400)
                        Sprites[i].Draw(bmpStores, Render, Camera.Pos.x, Camera.Pos.z, Camera.y + 10, Camera.Angle, 100);
                }
                // Each value is drawn as two digits at a fixed HUD position, redrawn over the same
                // spot every frame.
                clsNumbers.Draw(bmpNumbers, BackBuffer, 321, 70, ShroomsLeft);
                clsNumbers.Draw(bmpNumbers, BackBuffer, 551, 70, BubblesLeft);
                clsNumbers.Draw(bmpNumbers, BackBuffer, 521, 157, Minutes);
                clsNumbers.Draw(bmpNumbers, BackBuffer, 555, 157, Seconds);
                // Check marks are blitted onto BackBuffer and stay there until New_Level reloads
                // it.
                if (GotMega == true)
                    Allegro.alpha_blit(bmpCheck, BackBuffer, 0, 0, 100, 100, bmpCheck.w, bmpCheck.h);
                if (GotDuckie == true)
                    Allegro.alpha_blit(bmpCheck, BackBuffer, 0, 0, 320, 135, bmpCheck.w, bmpCheck.h);
                if (GotPipe == true)
                    Allegro.alpha_blit(bmpCheck, BackBuffer, 0, 0, 230, 135, bmpCheck.w, bmpCheck.h);
                if (GotFlower == true)
                    Allegro.alpha_blit(bmpCheck, BackBuffer, 0, 0, 410, 135, bmpCheck.w, bmpCheck.h);
                // The images take the bitmaps' Source only after all drawing, so a frame becomes
                // visible here.
                img2.Source = BackBuffer.Source;
                img1.Source = Render.Source;
            }
            else if (GameState == (int)GameModes.MODE_TITLE)
            {
                // Non-game states draw only a picture into Render; the HUD is shown as it was last
                // left.
                Allegro.blit(bmpSplash, Render, 0, 0, 0, 0, bmpSplash.w, bmpSplash.h);
                img1.Source = Render.Source;
                img2.Source = BackBuffer.Source;
            }
            else if (GameState == (int)GameModes.MODE_WIN)
            {
                Allegro.blit(bmpWin, Render, 0, 0, 0, 0, bmpSplash.w, bmpSplash.h);
                img1.Source = Render.Source;
                img2.Source = BackBuffer.Source;
            }
            else if (GameState == (int)GameModes.MODE_WIN2)
            {
                Allegro.blit(bmpWin2, Render, 0, 0, 0, 0, bmpSplash.w, bmpSplash.h);
                img1.Source = Render.Source;
                img2.Source = BackBuffer.Source;
            }
            else if (GameState == (int)GameModes.MODE_DEAD)
            {
                Allegro.blit(bmpLose, Render, 0, 0, 0, 0, bmpSplash.w, bmpSplash.h);
                img1.Source = Render.Source;
                img2.Source = BackBuffer.Source;
            }
            else if (GameState == (int)GameModes.MODE_INSTRUCT)
            {
                Allegro.blit(bmpInstructions, Render, 0, 0, 0, 0, bmpSplash.w, bmpSplash.h);
                img1.Source = Render.Source;
                img2.Source = BackBuffer.Source;
            }

        }

        /// <summary>
        /// The upper bound is exclusive, as in Random.Next, so RandomNumber(6, 8) yields 6 or 7.
        /// </summary>
        private int RandomNumber(int min, int max)
        {
            return random.Next(min, max);
        }
        /// <summary>
        /// Recursive quicksort of Sprites by dist over the inclusive range first..last,
        /// partitioning around the middle element's distance. Elements equal to the pivot are
        /// swapped too, which keeps i and j moving so the loop ends.
        /// </summary>
        private void SortObjects(int first, int last)
        {
            Object tmp;
            float d;
            int i = first;
            int j = last;
            d = Sprites[(first + last) >> 1].dist;
            do
            {
                while (Sprites[i].dist < d) i++;
                while (Sprites[j].dist > d) j--;
                if (i <= j)
                {
                    tmp = Sprites[i];
                    Sprites[i++] = Sprites[j];
                    Sprites[j--] = tmp;
                }
            } while (i <= j);
            // Each recursive call sorts its own inclusive subrange, so depth follows how evenly
            // the partitions split.
            if (first < j) SortObjects(first, j);
            if (last > i) SortObjects(i, last);
        }
        /// <summary>
        /// Angle between obj1's heading and the direction to obj2, in table units. Atan2 of (dx,
        /// dz) is scaled by 630.2536, about 3960 / 2π, and the 2970 offset lines up atan2's zero,
        /// along +z, with heading 2970, whose step is (0, +v). Example: camera at Angle 2970 with
        /// an object straight ahead on +z gives 2970 - 0 - 2970 = 0.
        /// </summary>
        private int find_angle_cam(Object obj1, Object obj2)
        {
            float angle = (float)Math.Atan2(obj2.Pos.x - obj1.Pos.x, obj2.Pos.z - obj1.Pos.z);
            angle *= 630.2536f;
            int ret = obj1.Angle - (int)angle - 2970;
            if (ret < 0)
            {
                ret += 3960;
            }
            // Differences over half a turn are measured the short way round, so 3000 becomes 960.
            if (ret > 1980)
            {
                ret = 3960 - ret;
            }
            // Math.Abs folds any value still negative after the single wrap above.
            return Math.Abs(ret);
        }
        /// <summary>
        /// The step 0.0015866629563584813 times 3960 is about 2π, so index i is i/3960 of a full
        /// turn in radians.
        /// </summary>
        public void BuildTables()
        {
            for (int i = 0; i < 3960; i++)
            {
                float radians = (float)(i * 0.0015866629563584813);
                SinTable[i] = (float)Math.Sin(radians);
                CosTable[i] = (float)Math.Cos(radians);
                RCosTable[i] = (float)(1000.0 / Math.Cos(radians));
            }
            // ViewHeight grows linearly with i for i in 0..99.
            for (int i = 0; i < 100; i++)
            {
                ViewHeight[i] = (float)(i * 0.271828282828283);
            }
        }
        /// <summary>
        /// Lays out a round by slot: 0 large mushroom, 1..99 small ones, 100 a fixed object beside
        /// the start, 101..104 single pickups, 105..125 bubbles, the rest trees. It then resets
        /// counters, flags and the HUD and starts the clock; each slot's role is rewritten whatever
        /// object the last sort left there.
        /// </summary>
        private void New_Level()
        {
            Camera.Pos.x = Camera.Pos.z = 1024;
            Camera.Vel.x = 0;
            Camera.YVelocity = 0;
            // Index 0 with Height 250 is what the pickup switch reads as the large mushroom.
            Sprites[0].Index = 0;
            Sprites[0].Index1 = Sprites[0].Index + 8;
            Sprites[0].Index2 = Sprites[0].Index + 16;
            Sprites[0].Frame = 0;
            Sprites[0].Pos.x = RandomNumber(50, 1998);
            Sprites[0].Pos.z = RandomNumber(50, 1998);
            Sprites[0].y = 0;
            Sprites[0].ScaleX = 75;
            Sprites[0].ScaleY = 75;
            Sprites[0].Type = 1;
            Sprites[0].Exists = 1;
            Sprites[0].YOffset = 28;
            Sprites[0].Width = 200;
            Sprites[0].Height = 250;
            Sprites[0].CosTable = CosTable;
            Sprites[0].SinTable = SinTable;
            // Small mushrooms; their heights 32..69 stay under the 100 threshold the pickup switch
            // tests.
            for (int i = 1; i < 100; i++)
            {
                Sprites[i].Index = 0;
                Sprites[i].Index1 = Sprites[i].Index + 8;
                Sprites[i].Index2 = Sprites[i].Index + 16;
                Sprites[i].Frame = 0;
                Sprites[i].Pos.x = RandomNumber(50, 1998);
                Sprites[i].Pos.z = RandomNumber(50, 1998);
                Sprites[i].y = 0;
                Sprites[i].ScaleX = 75;
                Sprites[i].ScaleY = 75;
                Sprites[i].Type = 1;
                Sprites[i].Exists = 1;
                Sprites[i].YOffset = 28;
                Sprites[i].Width = RandomNumber(20, 70);
                Sprites[i].Height = RandomNumber(32, 70);
                Sprites[i].CosTable = CosTable;
                Sprites[i].SinTable = SinTable;
            }
            // Placed at (1074, 1024), 50 units from the start along x.
            Sprites[100].Index = 1;
            Sprites[100].Index1 = Sprites[100].Index + 8;
            Sprites[100].Index2 = Sprites[100].Index + 16;
            Sprites[100].Frame = 0;
            Sprites[100].Pos.x = 1074;
            Sprites[100].Pos.z = 1024;
            Sprites[100].y = 0;
            Sprites[100].ScaleX = 75;
            Sprites[100].ScaleY = 75;
            Sprites[100].Type = 1;
            Sprites[100].Exists = 1;
            Sprites[100].YOffset = 20;
            Sprites[100].Width = 200;
            Sprites[100].Height = 150;
            Sprites[100].CosTable = CosTable;
            Sprites[100].SinTable = SinTable;
            Sprites[101].Index = 2;
            Sprites[101].Index1 = Sprites[101].Index + 8;
            Sprites[101].Index2 = Sprites[101].Index + 16;
            Sprites[101].Frame = 0;
            Sprites[101].Pos.x = RandomNumber(0, 2048);
            Sprites[101].Pos.z = RandomNumber(0, 2048);
            Sprites[101].y = 0;
            Sprites[101].ScaleX = 75;
            Sprites[101].ScaleY = 75;
            Sprites[101].Type = 1;
            Sprites[101].Exists = 1;
            Sprites[101].YOffset = 30;
            Sprites[101].Width = 150;
            Sprites[101].Height = 282;
            Sprites[101].CosTable = CosTable;
            Sprites[101].SinTable = SinTable;
            Sprites[102].Index = 3;
            Sprites[102].Index1 = Sprites[102].Index + 8;
            Sprites[102].Index2 = Sprites[102].Index + 16;
            Sprites[102].Frame = 0;
            Sprites[102].Pos.x = RandomNumber(0, 2048);
            Sprites[102].Pos.z = RandomNumber(0, 2048);
            Sprites[102].y = -1;
            Sprites[102].ScaleX = 75;
            Sprites[102].ScaleY = 75;
            Sprites[102].Type = 1;
            Sprites[102].Exists = 1;
            Sprites[102].YOffset = 36;
            Sprites[102].Width = 26;
            Sprites[102].Height = 63;
            Sprites[102].CosTable = CosTable;
            Sprites[102].SinTable = SinTable;
            Sprites[103].Index = 5;
            Sprites[103].Index1 = Sprites[103].Index + 8;
            Sprites[103].Index2 = Sprites[103].Index + 16;
            Sprites[103].Frame = 0;
            Sprites[103].Pos.x = RandomNumber(0, 2048);
            Sprites[103].Pos.z = RandomNumber(0, 2048);
            Sprites[103].y = 0;
            Sprites[103].ScaleY = 75;
            Sprites[103].ScaleX = 75;
            Sprites[103].Type = 1;
            Sprites[103].Exists = 1;
            Sprites[103].YOffset = 25;
            Sprites[103].Width = 32;
            Sprites[103].Height = 24;
            Sprites[103].CosTable = CosTable;
            Sprites[103].SinTable = SinTable;
            Sprites[104].Index = 4;
            Sprites[104].Index1 = Sprites[104].Index + 8;
            Sprites[104].Index2 = Sprites[104].Index + 16;
            Sprites[104].Frame = 0;
            Sprites[104].Pos.x = RandomNumber(0, 2048);
            Sprites[104].Pos.z = RandomNumber(0, 2048);
            Sprites[104].y = 0;
            Sprites[104].ScaleX = 75;
            Sprites[104].ScaleY = 75;
            Sprites[104].Type = 1;
            Sprites[104].Exists = 1;
            Sprites[104].YOffset = 16;
            Sprites[104].Width = 45;
            Sprites[104].Height = 65;
            Sprites[104].CosTable = CosTable;
            Sprites[104].SinTable = SinTable;
            // Bubbles get a heading, a speed of 0.50..0.79, a height 3..14 also kept in oldy, a
            // ChangeBubble of 2..6 and square sizes, since Height copies Width.
            for (int i = 105; i < 126; i++)
            {
                Sprites[i].Index = 24;
                Sprites[i].Angle = RandomNumber(0, 3960);
                Sprites[i].Index1 = Sprites[i].Index;
                Sprites[i].Index2 = Sprites[i].Index;
                Sprites[i].Frame = 0;
                Sprites[i].Pos.x = RandomNumber(524, 1524);
                Sprites[i].Pos.z = RandomNumber(524, 1524);
                Sprites[i].Vel.x = RandomNumber(50, 80) / 100.0f;
                Sprites[i].y = RandomNumber(3, 15);
                Sprites[i].oldy = Sprites[i].y;
                Sprites[i].ScaleX = 75;
                Sprites[i].ScaleY = 75;
                Sprites[i].Type = 1;
                Sprites[i].Exists = 1;
                Sprites[i].YOffset = 30;
                Sprites[i].Width = RandomNumber(20, 64);
                Sprites[i].Height = Sprites[i].Width;
                Sprites[i].CosTable = CosTable;
                Sprites[i].SinTable = SinTable;
                Sprites[i].ChangeBubble = RandomNumber(2, 7);
            }
            // Trees fill slots 126..723; Index 6 or 7 picks tree2 or tree1, and Index1 and Index2
            // point at their other images.
            for (int i = 126; i < MaxTrees + 1; i++)
            {
                Sprites[i].Index = RandomNumber(6, 8);
                Sprites[i].Index1 = Sprites[i].Index + 8;
                Sprites[i].Index2 = Sprites[i].Index + 16;
                Sprites[i].Frame = 0;
                Sprites[i].Pos.x = RandomNumber(75, 1973);
                Sprites[i].Pos.z = RandomNumber(75, 1973);
                Sprites[i].y = 0;
                Sprites[i].ScaleX = 75;
                Sprites[i].ScaleY = 75;
                Sprites[i].Type = 1;
                Sprites[i].Exists = 1;
                Sprites[i].YOffset = 35;
                Sprites[i].Width = RandomNumber(300, 700);
                Sprites[i].Height = RandomNumber(300, 700);
                Sprites[i].CosTable = CosTable;
                Sprites[i].SinTable = SinTable;
            }
            GameState = (int)GameModes.MODE_GAME;
            ShroomsLeft = 99;
            BubblesLeft = 21;
            Minutes = 5;
            Seconds = 59;
            // Started each round; SecondsEvent skips ticks outside MODE_GAME but never stops this
            // timer.
            SecondClick.Start();
            GotMega = false;
            GotFlower = false;
            GotDuckie = false;
            GotPipe = false;
            // A clean HUD, without the check marks of the last round.
            BackBuffer = Allegro.LoadBitmap("/Driving;component/data/hud.jpg");
            OkToJump = true;
        }

        /// <summary>
        /// Clicks step from title to instructions to a new round; clicks during play are ignored,
        /// and any end screen returns to the title.
        /// </summary>
        private void MainPage_MouseUp(object sender, MouseEventArgs e)
        {
            switch (GameState)
            {
                case (int)GameModes.MODE_TITLE:
                    GameState = (int)GameModes.MODE_INSTRUCT;
                    break;
                case (int)GameModes.MODE_INSTRUCT:
                    New_Level();
                    break;
                case (int)GameModes.MODE_GAME:
                    break;
                default:
                    GameState = (int)GameModes.MODE_TITLE;
                    break;
            }
        }
    }
}
