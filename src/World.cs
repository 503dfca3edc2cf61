using System;
using AllegroNET;

/// <summary>
/// Draws the sky and the ground of the 3D view so that they agree with Object.Draw: a point at
/// depth D and side offset L from the camera shows at x = w/2 + 618.75 * L / D and
/// y = hori + 269 * (CamY - height) / D.
/// </summary>
public class World
{
    // Handed in by MainPage, indexed by angle 0..3959. RCosTable (1000 / cos) and ViewHeight come
    // with them.
    public float[] CosTable;
    public float[] SinTable;
    public float[] RCosTable;
    public float[] ViewHeight;
    private BITMAP Sky;
    private BITMAP Floor;
    private BITMAP Map;

    public void LoadSky(string uri)
    {
        Sky = Allegro.LoadBitmap(uri);
    }

    /// <summary>
    /// The map is stretched over the 0..2048 play area; the floor repeats outside it.
    /// </summary>
    public void LoadFloor(string floorUri, string mapUri)
    {
        Floor = Allegro.LoadBitmap(floorUri);
        Map = Allegro.LoadBitmap(mapUri);
    }

    /// <summary>
    /// Fills the rows above the horizon with the sky, stretched to them. The sky goes once round
    /// in a full turn of 3960; turning left makes the angle grow and moves it right, as the
    /// sprites move.
    /// </summary>
    public void DrawSky(BITMAP Dest, float CamX, float CamZ, int CamY, int CamAngle, int hori)
    {
        // 3960 / (2 * pi * 618.75): about 1.02 angle steps a column.
        float steps = 1.01859f;
        int[] dest = Dest.Source.Pixels;
        int[] sky = Sky.Source.Pixels;
        for (int x = 0; x < Dest.w; x++)
        {
            int angle = (int)((x - (Dest.w >> 1)) * steps) - CamAngle;
            while (angle < 0) angle += 3960;
            int column = angle % 3960 * Sky.w / 3960;
            for (int y = 0; y < hori && y < Dest.h; y++)
                dest[y * Dest.w + x] = sky[y * Sky.h / hori * Sky.w + column];
        }
    }

    /// <summary>
    /// Fills every row from the horizon down with the ground at height 0.
    /// </summary>
    public void DrawGround(BITMAP Dest, float CamX, float CamZ, int CamY, int CamAngle, int hori)
    {
        // The same quarter turn offset as Object.Draw.
        int cAngle = CamAngle + 990;
        if (cAngle >= 3960)
            cAngle -= 3960;
        float sin = SinTable[cAngle];
        float cos = CosTable[cAngle];
        int[] dest = Dest.Source.Pixels;
        for (int y = Math.Max(hori, 0); y < Dest.h; y++)
        {
            // Depth of the row; the + 1 keeps the horizon row finite.
            float depth = 269.0f * CamY / (y + 1 - hori);
            for (int x = 0; x < Dest.w; x++)
            {
                float side = (x - (Dest.w >> 1)) * depth / 618.75f;
                float groundX = CamX + depth * sin - side * cos;
                float groundZ = CamZ + depth * cos + side * sin;
                if (groundX >= 0 && groundX < 2048 && groundZ >= 0 && groundZ < 2048)
                {
                    dest[y * Dest.w + x] = Map.Source.Pixels[(int)(groundZ * Map.h / 2048) * Map.w
                        + (int)(groundX * Map.w / 2048)];
                }
                else
                {
                    int fx = (int)Math.Floor(groundX) % Floor.w;
                    int fz = (int)Math.Floor(groundZ) % Floor.h;
                    dest[y * Dest.w + x] = Floor.Source.Pixels[(fz < 0 ? fz + Floor.h : fz) * Floor.w
                        + (fx < 0 ? fx + Floor.w : fx)];
                }
            }
        }
    }
}
