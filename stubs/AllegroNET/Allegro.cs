// Stand-in for AllegroNET, the bitmap library the game draws with: a small working replacement that
// loads images through StbImageSharp and does the pixel work on a WriteableBitmap's Pixels.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using StbImageSharp;

namespace AllegroNET
{
    public class BITMAP
    {
        public int w;
        public int h;
        /// <summary>
        /// The bitmap this one draws into, ready to show in an Image.
        /// </summary>
        public WriteableBitmap Source;
    }

    public static class Allegro
    {
        public static BITMAP create_bitmap(int w, int h, bool clear)
        {
            return new BITMAP { w = w, h = h, Source = new WriteableBitmap(w, h) };
        }

        /// <summary>
        /// Loads a PNG or JPEG resource named "/Assembly;component/path".
        /// </summary>
        public static BITMAP LoadBitmap(string uri)
        {
            var info = Application.GetResourceStream(new Uri(uri, UriKind.Relative));
            if (info == null)
                throw new FileNotFoundException("No resource " + uri, uri);
            ImageResult image = ImageResult.FromStream(info.Stream, ColorComponents.RedGreenBlueAlpha);
            BITMAP bmp = create_bitmap(image.Width, image.Height, true);
            byte[] d = image.Data;
            for (int i = 0; i < bmp.Source.Pixels.Length; i++)
                bmp.Source.Pixels[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
            return bmp;
        }

        public static void blit(BITMAP src, BITMAP dest, int sx, int sy, int dx, int dy, int w, int h)
        {
            Draw(src, dest, sx, sy, w, h, dx, dy, w, h, (s, d) => s);
        }

        /// <summary>
        /// Scales one rectangle into another, leaving out fully transparent source pixels.
        /// </summary>
        public static void stretch_blit(BITMAP src, BITMAP dest, int sx, int sy, int sw, int sh,
            int dx, int dy, int dw, int dh)
        {
            Draw(src, dest, sx, sy, sw, sh, dx, dy, dw, dh, (s, d) => (uint)s >> 24 == 0 ? d : s);
        }

        /// <summary>
        /// Blends the source over the destination by the source's alpha.
        /// </summary>
        public static void alpha_blit(BITMAP src, BITMAP dest, int sx, int sy, int dx, int dy, int w, int h)
        {
            Draw(src, dest, sx, sy, w, h, dx, dy, w, h, Blend);
        }

        private static int Blend(int s, int d)
        {
            int a = (int)((uint)s >> 24);
            int result = (int)(((uint)d >> 24) * (255 - a) / 255 + a) << 24;
            for (int shift = 0; shift < 24; shift += 8)
                result |= (((s >> shift) & 255) * a + ((d >> shift) & 255) * (255 - a)) / 255 << shift;
            return result;
        }

        /// <summary>
        /// Paints source rectangle (sx, sy, sw, sh) over destination rectangle (dx, dy, dw, dh),
        /// clipped to both bitmaps. Only the destination pixels inside the bitmap are visited, so a
        /// huge rectangle costs no more than the bitmap.
        /// </summary>
        private static void Draw(BITMAP src, BITMAP dest, int sx, int sy, int sw, int sh,
            int dx, int dy, int dw, int dh, Func<int, int, int> paint)
        {
            if (sw <= 0 || sh <= 0 || dw <= 0 || dh <= 0)
                return;
            int[] from = src.Source.Pixels;
            int[] to = dest.Source.Pixels;
            long bottom = Math.Min((long)dy + dh, dest.h);
            long right = Math.Min((long)dx + dw, dest.w);
            for (long y = Math.Max(dy, 0); y < bottom; y++)
            {
                long fy = sy + (y - dy) * sh / dh;
                if (fy < 0 || fy >= src.h)
                    continue;
                for (long x = Math.Max(dx, 0); x < right; x++)
                {
                    long fx = sx + (x - dx) * sw / dw;
                    if (fx < 0 || fx >= src.w)
                        continue;
                    long i = y * dest.w + x;
                    to[i] = paint(from[fy * src.w + fx], to[i]);
                }
            }
        }
    }
}
