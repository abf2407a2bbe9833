using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using static vsmPanel.Layout.Ast;

namespace vsmPanel.Layout
{
    [Serializable]
    public class FlowLayout
    {
        internal Microsoft.FSharp.Core.FSharpOption<layout> layout;

        /// <summary>
        /// Parses the layout markup. Text that is no XML at all, or markup the parser rejects,
        /// leaves the layout None, so RenderVisual shows its "Invalid Layout" fallback.
        /// </summary>
        public FlowLayout(string layoutString)
        {
            XElement xml;
            try
            {
                xml = XElement.Parse(layoutString);
            }
            catch (XmlException)
            {
                return;
            }
            if (Parser.parse(xml) is Parser.parseResult.Success success)
            {
                layout = FSharpOption<layout>.Some(success.Item);
            }
        }

        public UIElement RenderVisual(Brush background, Brush foreground, string[] text)
        {
            // Copied to a local so the null check and the Value read see the same option even if
            // the field is reassigned meanwhile.
            var lay = layout;
            // An F# None is represented as null, so this test means "no layout".
            if (lay != null)
            {
                var state = new WpfEmitter.emitterState(foreground, background, text);
                return WpfEmitter.Impl.emitLayout(state, lay.Value);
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
