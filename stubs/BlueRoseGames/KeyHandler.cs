// Stand-in for BlueRoseGames' keyboard helper: it listens to an element's key events and remembers
// which keys are down.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace BlueRoseGames.Helpers.Keyboard
{
    public class KeyHandler
    {
        private readonly HashSet<Key> down = new HashSet<Key>();

        public KeyHandler(UIElement element)
        {
            element.KeyDown += (sender, e) => down.Add(e.Key);
            element.KeyUp += (sender, e) => down.Remove(e.Key);
        }

        public bool IsKeyPressed(Key key)
        {
            return down.Contains(key);
        }
    }
}
