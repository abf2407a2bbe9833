/*
 * Button appearance flags where each state takes one bit so several combine, and Normal, zero,
 * means no bit is set.
 */
using System;

namespace vsmPanel.PresentationBinding
{
    [Flags]
    public enum ButtonViewState
    {
        Normal              = 0,
        Selected            = (1 << 0),            
        Active              = (1 << 1),
        Hide				= (1 << 2),
        Blink               = (1 << 3),
        Mark                = (1 << 4),
        Dim                 = (1 << 5),
        Disabled            = (1 << 6),
        Flat				= (1 << 7),
		Error               = (1 << 8),
        Pending             = (1 << 9),
        Connected           = (1 << 10),
        Multi               = (1 << 11),
        Locked              = (1 << 12),
        Fuzzy               = (1 << 13),
		Highlight           = (1 << 14),
        Static              = (1 << 15),
        /// <summary>
        /// Set if any of these five bits is present; test with (state &amp; AnySelected) != 0,
        /// because HasFlag would demand all five.
        /// </summary>
        AnySelected = Selected | Pending | Connected | Multi | Fuzzy,
        ActiveOrSelected = Active | AnySelected,
        /// <summary>
        /// Example: Active | Highlight is 0x4002, which overlaps this mask and so counts as a
        /// match.
        /// </summary>
        ActiveOrSelectedOrHighlight = ActiveOrSelected | Highlight
    }
}
