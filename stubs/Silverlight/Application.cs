// Stand-in for the Silverlight runtime, a browser plug-in that does not run here: only the members
// the game calls, plus RaiseStartup and RaiseExit for the host that plays the plug-in's part.
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static readonly Deployment Current = new Deployment();
        public Dispatcher Dispatcher { get; internal set; }
    }

    public class Application
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static Application Current { get; private set; }
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }

        public Application()
        {
            // Each application gets its own dispatcher, so an earlier page's timers never tick again.
            Current = this;
            Deployment.Current.Dispatcher = new Dispatcher();
        }

        public void RaiseStartup()
        {
            Run(() => Startup?.Invoke(this, new StartupEventArgs()));
        }

        public void RaiseExit()
        {
            Run(() => Exit?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Runs what the plug-in calls into the application: an exception goes to UnhandledException
        /// and is thrown on only if that leaves it unhandled.
        /// </summary>
        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var args = new ApplicationUnhandledExceptionEventArgs(ex);
                Current?.UnhandledException?.Invoke(Current, args);
                if (!args.Handled)
                    throw;
            }
        }

        /// <summary>
        /// Resolves "/Assembly;component/path" to that assembly's resource named path, or null.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string[] parts = uriResource.OriginalString.TrimStart('/').Split(";component/");
            Stream stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XElement root = XElement.Load(GetResourceStream(resourceLocator).Stream);
            if (component is UserControl control)
            {
                foreach (XElement child in root.Elements())
                    control.Content = Build(child);
            }
        }

        private static UIElement Build(XElement xml)
        {
            FrameworkElement element;
            switch (xml.Name.LocalName)
            {
                case "Canvas":
                    var canvas = new Canvas();
                    foreach (XElement child in xml.Elements())
                        canvas.Children.Add(Build(child));
                    element = canvas;
                    break;
                case "Image":
                    element = new Image();
                    break;
                default:
                    throw new NotSupportedException("XAML element " + xml.Name.LocalName);
            }
            element.Name = (string)xml.Attribute(Xaml + "Name");
            element.Left = (double?)xml.Attribute("Canvas.Left") ?? 0;
            element.Top = (double?)xml.Attribute("Canvas.Top") ?? 0;
            return element;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
