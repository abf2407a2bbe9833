using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ast;

namespace vsmPanel.Layout
{
    [Serializable]
    public class FlowLayout
    {
        internal Microsoft.FSharp.Core.FSharpOption<layout> layout;

        public UIElement RenderVisual(Brush background, Brush foreground, string[] text)
        {
            // Copied to a local so the null check and the Value read see the same option even if
            // the field is reassigned meanwhile.
            var lay = layout;
            // An F# None is represented as null, so this test means "no layout".
            if (lay != null)
            {
                var s = new WpfEmitter.emitterState(foreground, background, text);
                return WpfEmitter.Impl.emitLayout(s, lay.Value);
            }
            else
            {
                // The fallback takes only the foreground; the background and text lines are
                // ignored.
                return new TextBlock()
                {
                    Text = "Invalid Layout",
                    Foreground = foreground
                };
            }
        }
    }
}
