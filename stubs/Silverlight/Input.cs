// Stand-in for Silverlight's input types: the keys the game reads and the event arguments it takes.
namespace System.Windows.Input
{
    public enum Key
    {
        A,
        I,
        J,
        K,
        L,
    }

    public class KeyEventArgs : EventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : EventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
