/*
 * xUnit tests that run the game's real App and MainPage on the stub runtime. The Raise methods
 * stand for clicks and keys, and Frames moves the dispatcher clock so the page's timer ticks.
 * Helpers read and write MainPage's private fields by name. They also read single pixels from the
 * 640-wide bitmaps behind the img1 and img2 images, and compare them with the top-left pixel of a
 * resource picture or with bitmaps built by Marked. Two tests call Object and World directly with
 * hand-made bitmaps, without the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using AllegroNET;
using Driving;
using Xunit;

// One dispatcher serves the page, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the plug-in does and plays it with clicks, keys and passing time.
/// Private state is read, or set where the game places things at random, by reflection.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new GameTests for each test, and constructing the App runs the Application
    /// constructor, which gives Deployment.Current a new Dispatcher. So each test starts at time
    /// zero with none of an earlier test's timers.
    /// </summary>
    private readonly App app = new App();
    private readonly MainPage page;

    public GameTests()
    {
        app.RaiseStartup();
        page = (MainPage)app.RootVisual;
    }

    // The game loop ticks every 33 ms from the page's start, so this runs exactly n frames.
    private void Frames(int n)
    {
        // Advance counts on from the clock's current time and runs a tick due exactly at the end.
        // From time 0, Frames(1) ends at 33 ms with the first tick run, and later calls stay on
        // tick boundaries.
        Deployment.Current.Dispatcher.Advance(TimeSpan.FromMilliseconds(33 * n));
    }

    private void StartRound()
    {
        // The frame lets the title screen appear. The first click then leads to the instructions
        // and the second to MODE_GAME, as ClicksLeadFromTitleToRoundAndBack checks step by step.
        Frames(1);
        page.RaiseMouseLeftButtonUp();
        page.RaiseMouseLeftButtonUp();
    }

    private T Get<T>(string name)
    {
        return (T)Field(name).GetValue(page);
    }

    private void Set(string name, object value)
    {
        Field(name).SetValue(page, value);
    }

    /// <summary>
    /// GetField gives null for a name MainPage lacks, so a misspelt name in Get or Set fails with a
    /// NullReferenceException rather than an assertion.
    /// </summary>
    private static FieldInfo Field(string name)
    {
        return typeof(MainPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }

    private GameModes State
    {
        get { return (GameModes)Get<int>("GameState"); }
    }

    private Object Camera
    {
        // Object is a class (the tests assign to members of this property's result), so this is
        // the page's own camera, and setting Angle, Pos or Vel changes the running game.
        get { return Get<Object>("Camera"); }
    }

    private Object Sprite(Func<Object, bool> kind)
    {
        // First throws InvalidOperationException when no sprite matches, which fails the test at
        // once.
        return Get<List<Object>>("Sprites").First(kind);
    }

    private int Shown(string image, int x, int y)
    {
        return ((WriteableBitmap)Get<Image>(image).Source).Pixels[y * 640 + x];
    }

    private static int Art(string file)
    {
        // Only the top-left pixel of the picture is taken, so a comparison passes only where the
        // screen shows that same colour.
        return Allegro.LoadBitmap("/Driving;component/data/" + file).Source.Pixels[0];
    }

    private static BITMAP Marked(int w, int h, Func<int, int, int> colour)
    {
        BITMAP bmp = Allegro.create_bitmap(w, h, true);
        // Pixel i sits at column i % w and row i / w: for w = 160, i = 170 is (10, 1).
        for (int i = 0; i < w * h; i++)
            bmp.Source.Pixels[i] = colour(i % w, i / w);
        return bmp;
    }

    [Fact]
    public void StartShowsTheTitleAboveTheHud()
    {
        Frames(1);
        Assert.Equal(GameModes.MODE_TITLE, State);
        Assert.Equal(25, Get<List<BITMAP>>("bmpStores").Count(b => b.w == 64));
        Assert.Equal(Art("splash.jpg"), Shown("img1", 320, 140));
        Assert.Equal(Art("hud.jpg"), Shown("img2", 320, 100));
        Assert.Equal(280, Canvas.GetTop(Get<Image>("img2")));
    }

    [Fact]
    public void ClicksLeadFromTitleToRoundAndBack()
    {
        Frames(1);
        page.RaiseMouseLeftButtonUp();
        Frames(1);
        Assert.Equal(Art("instructions.jpg"), Shown("img1", 320, 140));
        page.RaiseMouseLeftButtonUp();
        Frames(1);
        Assert.Equal(GameModes.MODE_GAME, State);
        Assert.NotEqual(Art("instructions.jpg"), Shown("img1", 320, 140));
        page.RaiseMouseLeftButtonUp();
        Assert.Equal(GameModes.MODE_GAME, State);
        // Forcing MODE_DEAD skips playing the round out. The next frame shows the lose picture,
        // and a click goes back to the title.
        Set("GameState", (int)GameModes.MODE_DEAD);
        Frames(1);
        Assert.Equal(Art("loose.jpg"), Shown("img1", 320, 140));
        page.RaiseMouseLeftButtonUp();
        Frames(1);
        Assert.Equal(Art("splash.jpg"), Shown("img1", 320, 140));
    }

    [Fact]
    public void AnUnhandledErrorIsReportedAndTheGameGoesOn()
    {
        TextWriter error = Console.Error;
        var report = new StringWriter();
        Console.SetError(report);
        try
        {
            BITMAP hud = Get<BITMAP>("BackBuffer");
            // Without a back buffer the frame throws. Frames still returns, which shows the app's
            // UnhandledException handler marked the error handled, since Application.Run rethrows
            // it otherwise.
            Set("BackBuffer", null);
            Frames(1);
            Assert.Contains("throw new Error(\"Unhandled Error in Silverlight Application", report.ToString());
            Set("BackBuffer", hud);
            page.RaiseMouseLeftButtonUp();
            Frames(1);
            Assert.Equal(Art("instructions.jpg"), Shown("img1", 320, 140));
        }
        finally
        {
            // Restored in finally, so a failed assertion does not leave later tests writing into
            // this StringWriter.
            Console.SetError(error);
        }
    }

    [Fact]
    public void KeysSteerThrottleAndJump()
    {
        StartRound();
        // J adds 20 and wraps: 3950 + 20 = 3970, less 3960 gives 10. L then takes 20 off: 10 - 20
        // = -10, plus 3960 gives 3950.
        Camera.Angle = 3950;
        page.RaiseKeyDown(Key.J);
        Frames(1);
        Assert.Equal(10, Camera.Angle);
        page.RaiseKeyUp(Key.J);
        page.RaiseKeyDown(Key.L);
        Frames(1);
        Assert.Equal(3950, Camera.Angle);
        page.RaiseKeyUp(Key.L);

        page.RaiseKeyDown(Key.I);
        Frames(50);
        Assert.Equal(8, Camera.Vel.x);
        page.RaiseKeyUp(Key.I);
        Frames(100);
        Assert.Equal(0, Camera.Vel.x);
        page.RaiseKeyDown(Key.K);
        Frames(50);
        // Reverse with K stops at -4. One coasting frame moves it 0.09 toward zero, and 50 more
        // (0.09 x 50 = 4.5) reach 0.
        Assert.Equal(-4, Camera.Vel.x);
        page.RaiseKeyUp(Key.K);
        Frames(1);
        Assert.Equal(-3.91f, Camera.Vel.x, 3);
        Frames(50);
        Assert.Equal(0, Camera.Vel.x);

        // At angle 0, speed 8 carries x from 2047 past the edge, and it is held at 2048. At the
        // quarter turn 990, z goes down from 3 and is held at 0. The round goes on.
        Camera.Pos.x = 2047;
        Camera.Pos.z = 3;
        Camera.Angle = 0;
        Camera.Vel.x = 8;
        Frames(1);
        Assert.Equal(2048, Camera.Pos.x);
        Camera.Angle = 990;
        Frames(1);
        Assert.Equal(0, Camera.Pos.z);
        Assert.Equal(GameModes.MODE_GAME, State);
        Camera.Vel.x = 0;

        // One frame after A the camera is at height 21, above the usual 14. While it is in the air
        // J does not turn it; after landing it does: 990 + 20 = 1010.
        page.RaiseKeyDown(Key.A);
        Frames(1);
        page.RaiseKeyUp(Key.A);
        Assert.Equal(21, Camera.y);
        page.RaiseKeyDown(Key.J);
        Frames(5);
        Assert.Equal(990, Camera.Angle);
        Assert.True(Camera.y > 14);
        page.RaiseKeyUp(Key.J);
        Frames(60);
        Assert.Equal(14, Camera.y);
        page.RaiseKeyDown(Key.J);
        Frames(1);
        Assert.Equal(1010, Camera.Angle);
    }

    [Fact]
    public void TheViewDrawsSkyGroundAndNearSpritesOverFarOnes()
    {
        StartRound();
        // Every sprite is hidden first, so only the four placed below can reach the checked
        // pixels.
        foreach (Object sprite in Get<List<Object>>("Sprites"))
            sprite.Exists = 0;
        Camera.SetPos(1000, 1000, 14, 0);
        List<BITMAP> art = Get<List<BITMAP>>("bmpStores");
        // The sign is 100 ahead along x and the tree 200 ahead on the same line. The nearer sign
        // must cover the centre, while the tree shows 30 columns left, beyond the narrow sign.
        Object sign = Sprite(s => s.Index == 1);
        sign.SetPos(1100, 1000, 0, 0);
        sign.Width = 40;
        sign.Height = 200;
        Object tree = Sprite(s => s.Index == 7);
        tree.SetPos(1200, 1000, 0, 0);
        tree.Width = tree.Height = 200;
        Object far = Sprite(s => s.Index == 6 && s != tree);
        far.SetPos(1950, 1000, 0, 0);
        far.Width = far.Height = 2000;
        Object aside = Sprite(s => s.Index == 6 && s != far);
        aside.SetPos(1150, 1126, 0, 0);
        aside.Width = aside.Height = 1200;
        sign.Exists = tree.Exists = far.Exists = aside.Exists = 1;
        Frames(1);

        Assert.Equal(Art("Sky00.png"), Shown("img1", 5, 5));
        Assert.Equal(Art("maptest.jpg"), Shown("img1", 5, 275));
        Assert.Equal(art[1].Source.Pixels[0], Shown("img1", 320, 100));
        Assert.Equal(art[7].Source.Pixels[0], Shown("img1", 290, 100));
        Assert.Equal(Art("Sky00.png"), Shown("img1", 250, 50));
        Assert.Equal(Art("Sky00.png"), Shown("img1", 600, 50));
    }

    [Fact]
    public void WorldAndSpritesShareOneProjection()
    {
        float[] sin = Get<float[]>("SinTable");
        float[] cos = Get<float[]>("CosTable");
        BITMAP dest = Allegro.create_bitmap(640, 280, true);

        var sprite = new Object { SinTable = sin, CosTable = cos, Width = 64, Height = 64, ScaleX = 75, ScaleY = 75, YOffset = 28, dist = 100 };
        sprite.SetPos(1100, 1000, 0, 0);
        var red = new List<BITMAP> { Marked(1, 1, (x, y) => unchecked((int)0xFFFF0000)) };
        sprite.Draw(red, dest, 1000, 1000, 24, 0, 100);
        // With the camera at height 24 and the horizon at 100, the sprite 100 ahead on the line of
        // sight is expected at column 320, row 150, and not 50 columns left.
        Assert.Equal(unchecked((int)0xFFFF0000), dest.Source.Pixels[150 * 640 + 320]);
        Assert.NotEqual(unchecked((int)0xFFFF0000), dest.Source.Pixels[150 * 640 + 270]);
        Array.Clear(dest.Source.Pixels);
        sprite.dist = 900;
        sprite.Draw(red, dest, 1000, 1000, 24, 0, 100);
        Assert.DoesNotContain(unchecked((int)0xFFFF0000), dest.Source.Pixels);
        // A type-0 sprite shows the direction frame that its angle gives: (1100 + 76) / 110 is 10.
        var frames = Enumerable.Range(0, 36).Select(n => Marked(1, 1, (x, y) => unchecked((int)0xFF000000) | n)).ToList();
        sprite.dist = 100;
        sprite.Angle = 1100;
        sprite.Draw(frames, dest, 1000, 1000, 24, 0, 100);
        Assert.Equal(unchecked((int)0xFF000000) | 10, dest.Source.Pixels[150 * 640 + 320]);

        // One map cell is marked: the ground point 100 ahead, at x 1100, z 1000.
        var world = new World { SinTable = sin, CosTable = cos };
        Action<string, BITMAP> give = (name, bmp) =>
            typeof(World).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(world, bmp);
        // The map is 256 cells over 2048 units, 8 units a cell, and cell (137, 125) holds the
        // ground point (1100, 1000).
        give("Map", Marked(256, 256, (x, y) => x == 1100 / 8 && y == 1000 / 8 ? 1 : 2));
        give("Floor", Marked(64, 64, (x, y) => 3));
        world.DrawGround(dest, 1000, 1000, 24, 0, 100);
        // Row 164 gives depth 269 * 24 / (164 + 1 - 100) = 99.3. At angle 0, the sine at 990 is 1
        // and the cosine 0, so column 320 hits x 1099.3, z 1000, the marked cell (137, 125). Row
        // 140 gives depth 157.5 and cell 144. Column 250 on row 164 is 11.2 to the side, at z
        // 988.8, cell 123.
        Assert.Equal(1, dest.Source.Pixels[164 * 640 + 320]);
        Assert.Equal(2, dest.Source.Pixels[140 * 640 + 320]);
        Assert.Equal(2, dest.Source.Pixels[164 * 640 + 250]);

        // Sky column c holds c; turning left moves it right, and a full turn brings it round.
        give("Sky", Marked(1024, 1, (x, y) => x));
        world.DrawSky(dest, 1000, 1000, 24, 0, 100);
        // At column 320 the angle is 0, column 0 of the sky, and row 99 maps to sky row 99 * 1 /
        // 100 = 0.
        Assert.Equal(0, dest.Source.Pixels[99 * 640 + 320]);
        world.DrawSky(dest, 1000, 1000, 24, 20, 100);
        // With CamAngle 20, column 340 gives (int)(20 * 1.01859) - 20 = 0, so the sky has moved 20
        // columns right.
        Assert.Equal(0, dest.Source.Pixels[99 * 640 + 340]);
        world.DrawSky(dest, 1000, 1000, 24, 3959, 100);
        // With CamAngle 3959, column 319 gives (int)(-1.01859) - 3959 = -3960, which the wrap
        // brings to 0.
        Assert.Equal(0, dest.Source.Pixels[319]);
    }

    [Fact]
    public void TheHudShowsCountersAndCheckMarks()
    {
        // Glyph n of the number strip is coloured n.
        Set("bmpNumbers", Marked(160, 19, (x, y) => x / 16));
        StartRound();
        Camera.SetPos(0, 0, 14, 0);
        Frames(1);
        // Each pixel's colour is the glyph index drawn there, so the HUD is expected to read 99,
        // 21, 05 and 59.
        Assert.Equal(new[] { 9, 9, 2, 1, 0, 5, 5, 9 }, new[] { Shown("img2", 321, 70), Shown("img2", 337, 70),
            Shown("img2", 551, 70), Shown("img2", 567, 70), Shown("img2", 521, 157), Shown("img2", 537, 157),
            Shown("img2", 555, 157), Shown("img2", 571, 157) });
        // At the corner the camera reaches no pickup, so no check mark shows yet.
        Assert.NotEqual(Art("check.png"), Shown("img2", 101, 101));

        // A check mark of one round is gone in the next.
        Set("GotDuckie", true);
        Frames(1);
        Assert.Equal(Art("check.png"), Shown("img2", 321, 136));
        // Losing and clicking back to the title lets StartRound begin a fresh round, whose HUD
        // must not carry the duckie mark over.
        Set("GameState", (int)GameModes.MODE_DEAD);
        page.RaiseMouseLeftButtonUp();
        StartRound();
        Camera.SetPos(0, 0, 14, 0);
        Frames(1);
        Assert.NotEqual(Art("check.png"), Shown("img2", 321, 136));
    }

    [Fact]
    public void PickupsWithin20UnitsCount()
    {
        // Nothing lies within 20 units of the corner but what a test puts there.
        StartRound();
        Camera.SetPos(0, 0, 14, 0);
        int minutes = Get<int>("Minutes");
        Action<Object> pick = sprite =>
        {
            // At (5, 5) the sprite is 7.07 units from the camera at the corner, inside 20, and two
            // frames later it is expected gone.
            sprite.SetPos(5, 5, sprite.y, sprite.Angle);
            Frames(2);
            Assert.Equal(0, sprite.Exists);
        };

        pick(Sprite(s => s.Index == 0 && s.Height <= 100));
        Frames(2);
        Assert.Equal(98, Get<int>("ShroomsLeft"));
        foreach (Object bubble in Get<List<Object>>("Sprites").Where(s => s.Index == 24).ToList())
            pick(bubble);
        Assert.Equal(0, Get<int>("BubblesLeft"));
        pick(Sprite(s => s.Index == 0 && s.Height > 100));
        pick(Sprite(s => s.Index == 2));
        pick(Sprite(s => s.Index == 5));
        pick(Sprite(s => s.Index == 4));
        Assert.True(Get<bool>("GotMega") && Get<bool>("GotFlower") && Get<bool>("GotPipe") && Get<bool>("GotDuckie"));
        // The four special pickups add four minutes in all.
        Assert.Equal(minutes + 4, Get<int>("Minutes"));
        foreach (int[] at in new[] { new[] { 101, 101 }, new[] { 321, 136 }, new[] { 231, 136 }, new[] { 411, 136 } })
            Assert.Equal(Art("check.png"), Shown("img2", at[0], at[1]));

        Object sign = Sprite(s => s.Index == 1);
        sign.SetPos(5, 5, 0, 0);
        Frames(2);
        // A sign within reach is not collected and leaves the mushroom count alone.
        Assert.Equal(1, sign.Exists);
        Assert.Equal(98, Get<int>("ShroomsLeft"));

        Assert.Null(Get<Image>("img1").Effect);
        // The Index 3 pickup puts a DirectionalBlurEffect on the view, which is expected gone
        // within 910 frames, about 30 seconds at 33 ms.
        pick(Sprite(s => s.Index == 3));
        Assert.IsType<DirectionalBlurEffect>(Get<Image>("img1").Effect);
        Frames(910);
        Assert.Null(Get<Image>("img1").Effect);
    }

    [Fact]
    public void BubblesDriftTurnBackAndBob()
    {
        // Built by hand, so Move runs without the page or its timer.
        var bubble = new Object { Index = 24, SinTable = Get<float[]>("SinTable"), CosTable = Get<float[]>("CosTable") };
        bubble.SetPos(2047.8f, 1000, 10, 0);
        bubble.oldy = 10;
        bubble.ChangeBubble = 3;
        bubble.Vel.x = 0.5f;
        var heights = new List<int>();
        for (int i = 0; i < 200; i++)
        {
            bubble.Move();
            heights.Add(bubble.y);
        }
        // It turns back on the step that passes 2048.
        Assert.Equal(2048.3f - 199 * 0.5f, bubble.Pos.x, 2);
        Assert.Equal(1000, bubble.Pos.z);
        // The first Move carries x to 2048.3 and turns it, and the other 199 steps of 0.5 bring it
        // to 1948.8. Meanwhile the height swings 4 either side of oldy 10.
        Assert.Equal(new[] { 6, 14 }, new[] { heights.Min(), heights.Max() });

        var tree = new Object { Index = 7 };
        tree.SetPos(100, 100, 0, 0);
        tree.Move();
        Assert.Equal(new[] { 100f, 100f, 0 }, new[] { tree.Pos.x, tree.Pos.z, tree.y });
    }

    [Fact]
    public void TheClockRunsOnlyInPlayAndDecidesTheEnding()
    {
        StartRound();
        // StartRound's frame plus these 31 make 32, and the clock is expected to read 5:58.
        Frames(31);
        Assert.Equal(new[] { 5, 58 }, new[] { Get<int>("Minutes"), Get<int>("Seconds") });
        Set("Minutes", 0);
        Set("Seconds", 0);
        Frames(31);
        Assert.Equal(GameModes.MODE_DEAD, State);
        Frames(31);
        // The clock is expected to stay at 59 through frames outside MODE_GAME, which is this
        // test's check that it counts only in play.
        Assert.Equal(59, Get<int>("Seconds"));

        Set("GameState", (int)GameModes.MODE_GAME);
        Set("Minutes", 0);
        Set("Seconds", 0);
        // With the pipe taken, the same run-out gives MODE_WIN instead of MODE_DEAD.
        Set("GotPipe", true);
        Frames(31);
        Assert.Equal(GameModes.MODE_WIN, State);
    }

    [Fact]
    public void TouchingTheBorderWithEveryMushroomIsTheSecondEnding()
    {
        StartRound();
        Set("GotMega", true);
        Set("ShroomsLeft", 1);
        Camera.SetPos(2040, 1000, 14, 0);
        Camera.Vel.x = 8;
        // Speed 8 from x 2040 reaches the 2048 border in one frame. With one mushroom left the
        // round goes on, and with none it ends in MODE_WIN2.
        Frames(1);
        Assert.Equal(GameModes.MODE_GAME, State);
        Set("ShroomsLeft", 0);
        Frames(1);
        Assert.Equal(GameModes.MODE_WIN2, State);
    }
}
