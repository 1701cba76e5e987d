/*
 * A split container with double buffering on, which reduces flicker on repaint.
 */
using System.Windows.Forms;

namespace CyteNo.UserControls
{
    public sealed class DoubleBufferSplitContainer : SplitContainer
    {
        public DoubleBufferSplitContainer() { DoubleBuffered = true; }
    }
}
