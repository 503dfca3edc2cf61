using System;
using AllegroNET;

public class clsNumbers
{
    public static void Draw(BITMAP Src, BITMAP Dest, int x, int y, int Value)
    {
        // Glyph n sits at x = n * 16 in the strip. Example: 57 draws from x 80 and 112.
        int ZX = (int)Math.Floor( (double)(Value / 10) );
        int ZY = Value % 10;
        Allegro.blit(Src, Dest, ZX * 16, 0, x, y, 16, 19);
        Allegro.blit(Src, Dest, ZY * 16, 0, x + 16, y, 16, 19);
    }
}
