/*
 * Draws Value as two digits, each a 16x19 glyph taken from Src at x = digit * 16.
 */
using AllegroNET;

public class clsNumbers
{
    public static void Draw(BITMAP Src, BITMAP Dest, int x, int y, int Value)
    {
        int tens = Value / 10;
        int units = Value % 10;
        Allegro.blit(Src, Dest, tens * 16, 0, x, y, 16, 19);
        Allegro.blit(Src, Dest, units * 16, 0, x + 16, y, 16, 19);
    }
}
