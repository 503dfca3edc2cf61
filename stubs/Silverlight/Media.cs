// Stand-in for Silverlight's bitmaps, effects and browser bridge. The browser is not here, so
// HtmlPage.Window.Eval writes its script to standard error.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap : ImageSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        /// <summary>
        /// ARGB, one int a pixel, row by row.
        /// </summary>
        public int[] Pixels { get; private set; }
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect
    {
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}

// Namespaces the game only names in its usings: a type the game never sees keeps each one there.
namespace System.Windows.Documents
{
    internal class Placeholder
    {
    }
}

namespace System.Windows.Ink
{
    internal class Placeholder
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal class Placeholder
    {
    }
}
