// The host's part: it plays the Silverlight plug-in that would load the game in a page. It creates
// the App, raises Startup, then takes commands from standard input, one a line:
//   click | down KEY | up KEY | wait MS | shot FILE
// and raises Exit at the end of the input.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using StbImageWriteSharp;

public static class Program
{
    public static void Main()
    {
        var app = new Driving.App();
        app.RaiseStartup();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string command = words.Length > 0 ? words[0] : "";
            string arg = words.Length > 1 ? words[1] : "";
            Key key;
            int ms;
            if (command == "click")
                app.RootVisual.RaiseMouseLeftButtonUp();
            else if (command == "down" && Enum.TryParse(arg, true, out key))
                app.RootVisual.RaiseKeyDown(key);
            else if (command == "up" && Enum.TryParse(arg, true, out key))
                app.RootVisual.RaiseKeyUp(key);
            else if (command == "wait" && int.TryParse(arg, out ms))
                Deployment.Current.Dispatcher.Advance(TimeSpan.FromMilliseconds(ms));
            else if (command == "shot" && arg != "")
                Shot((UserControl)app.RootVisual, arg);
            else if (command != "")
                Console.WriteLine("Unknown command: " + line);
        }
        app.RaiseExit();
    }

    /// <summary>
    /// Writes the page as it shows now, each image at its Canvas place, as a PNG.
    /// </summary>
    private static void Shot(UserControl page, string file)
    {
        var root = (Canvas)page.Content;
        int width = 0;
        int height = 0;
        foreach (Image image in root.Children)
        {
            if (image.Source is WriteableBitmap bmp)
            {
                width = Math.Max(width, (int)Canvas.GetLeft(image) + bmp.PixelWidth);
                height = Math.Max(height, (int)Canvas.GetTop(image) + bmp.PixelHeight);
            }
        }
        byte[] rgba = new byte[width * height * 4];
        foreach (Image image in root.Children)
        {
            if (image.Source is WriteableBitmap bmp)
            {
                int left = (int)Canvas.GetLeft(image);
                int top = (int)Canvas.GetTop(image);
                for (int y = 0; y < bmp.PixelHeight; y++)
                {
                    for (int x = 0; x < bmp.PixelWidth; x++)
                    {
                        int argb = bmp.Pixels[y * bmp.PixelWidth + x];
                        int i = ((top + y) * width + left + x) * 4;
                        rgba[i] = (byte)(argb >> 16);
                        rgba[i + 1] = (byte)(argb >> 8);
                        rgba[i + 2] = (byte)argb;
                        rgba[i + 3] = (byte)(argb >> 24);
                    }
                }
            }
        }
        using (Stream stream = File.Create(file))
        {
            new ImageWriter().WritePng(rgba, width, height, ColorComponents.RedGreenBlueAlpha, stream);
        }
        Console.WriteLine("Wrote " + file);
    }
}
