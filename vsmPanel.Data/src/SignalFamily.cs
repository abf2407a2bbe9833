/*
 * Holds the display data of a signal family (name, nick, background and foreground colour) read
 * from an Express node. SignalHolder keeps one instance per family rsn. A Signal creates and reads
 * that instance when its family container names a family the holder does not know yet.
 */
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    public sealed class SignalFamily : DataObject
    {
        public string Name { get; private set; }
        public string Nick { get; private set; }
        public ColorArgb BackgroundColor { get; private set; }
        public ColorArgb ForegroundColor { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Handles the four display attributes and returns true for them; any other id is left to
        /// the base class and its result.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node)
        {
            // read supported attributes
            switch (node.Id)
            {
                case EExpress.SET_NAME:
                    Name = node.GetValue<string>();
                    break;
                case EExpress.SET_FAMILY_NICK:
                    Nick = node.GetValue<string>();
                    break;
                case EExpress.SET_BACKGROUND_COLOR:
                    BackgroundColor = node.GetValue<ColorArgb>();
                    break;
                case EExpress.SET_FOREGROUND_COLOR:
                    ForegroundColor = node.GetValue<ColorArgb>();
                    break;
                default:
                    return base.ReadExpressAttribute(node);
            }

            return true;
        }
    }
}
