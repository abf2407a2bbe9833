/*
 * A boolean flag whose Strobe raises Changed only when the new value differs from State, so
 * repeated equal strobes stay silent.
 */
using System;

namespace vsmPanel.Presentation.Controls.Shuffle.ViewModel
{
    public class Trigger
    {
        public bool State { get; private set; }
        public void Strobe(bool value)
        {
            if (State != value)
            {
                State = value;
                Changed?.Invoke(this, new EventArgs());
            }
        }
        public event EventHandler Changed;
    }
}
