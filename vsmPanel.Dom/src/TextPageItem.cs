/*
 * Holds a text page item that adds only a font string, read from the TmpltMMD_TextFont attribute.
 * Its z-order comes from the shared page item rule, and every other attribute goes to the base
 * reader.
 */
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
  public class TextPageItem : PageItem
  {
    private string _fontString;


    protected internal TextPageItem(DomObjectFactory factory, Panel panel)
      : base(factory, panel)
    {
    }


    public override int ZIndex
    {
      get { return GetSmartPageItemZIndex(this); }
    }
    /// <summary>
    /// Null until the font attribute is read; the string is stored as given.
    /// </summary>
    public string FontString
    {
      get { return _fontString; }
      private set { SetProperty(ref _fontString, value, "FontString"); }
    }


    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        case EExpress.TmpltMMD_TextFont:
          this.FontString = node.GetValue<string>();
          break;

        default:
          return base.ReadExpressAttribute(node, context);
      }
      return true;
    }
  }
}
