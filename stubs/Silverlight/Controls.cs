// Stand-in for Silverlight's element tree: the members the game calls, plus RaiseMouseLeftButtonUp,
// RaiseKeyDown and RaiseKeyUp for the host that routes input to the page.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    public class UIElement
    {
        internal double Left;
        internal double Top;

        public Effect Effect { get; set; }
        /// <summary>
        /// These are plain events in this stub: raising one calls only the handlers on that
        /// element. In Silverlight they are routed events that also bubble up to the element's
        /// parents.
        /// </summary>
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public void RaiseMouseLeftButtonUp()
        {
            Application.Run(() => MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs()));
        }

        public void RaiseKeyDown(Key key)
        {
            Application.Run(() => KeyDown?.Invoke(this, new KeyEventArgs(key)));
        }

        public void RaiseKeyUp(Key key)
        {
            Application.Run(() => KeyUp?.Invoke(this, new KeyEventArgs(key)));
        }

        internal virtual IEnumerable<UIElement> Inside()
        {
            return new UIElement[0];
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public object FindName(string name)
        {
            if (Name == name)
                return this;
            foreach (UIElement child in Inside())
            {
                object found = (child as FrameworkElement)?.FindName(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        internal override IEnumerable<UIElement> Inside()
        {
            return Content == null ? base.Inside() : new[] { Content };
        }
    }

    public class Canvas : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        public static double GetLeft(UIElement element)
        {
            return element.Left;
        }

        public static double GetTop(UIElement element)
        {
            return element.Top;
        }

        internal override IEnumerable<UIElement> Inside()
        {
            return Children;
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }
}
