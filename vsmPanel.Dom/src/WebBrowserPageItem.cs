/*
 * Holds the settings of a web browser page item read from express attributes: a base and an
 * initial URL, and flags for showing the URL, editing it and showing navigation buttons.
 * EffectiveUrl is worked out on each get from the two URL parts, so both URL setters announce it
 * changed themselves. Ids not handled here go to the PageItem reader, and the boolean result
 * reports whether a node was taken.
 */
using System;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
  public class WebBrowserPageItem : PageItem
  {
    private string _baseUrl;
    private string _initialUrl;
    private bool _isUrlVisible;
    private bool _isUrlEditable;
    private bool _isNavigationButtonsVisible;


    protected internal WebBrowserPageItem(DomObjectFactory factory, Panel panel)
      : base(factory, panel)
    {
    }


    public override int ZIndex
    {
      get { return GetSmartPageItemZIndex(this); }
    }
    public string InitialUrl
    {
      get { return _initialUrl; }
      private set
      {
        // EffectiveUrl has no setter of its own, so a change to either part must be announced
        // here; it is raised after every set, even when SetProperty finds no change.
        SetProperty(ref _initialUrl, value, "InitialUrl");
        OnPropertyChanged("EffectiveUrl");
      }
    }
    public string BaseUrl
    {
      get { return _baseUrl; }
      private set
      {
        SetProperty(ref _baseUrl, value, "BaseUrl");
        OnPropertyChanged("EffectiveUrl");
      }
    }
    public bool IsUrlVisible
    {
      get { return _isUrlVisible; }
      private set { SetProperty(ref _isUrlVisible, value, "IsUrlVisible"); }
    }
    public bool IsUrlEditable
    {
      get { return _isUrlEditable; }
      private set { SetProperty(ref _isUrlEditable, value, "IsUrlEditable"); }
    }
    public bool IsNavigationButtonsVisible
    {
      get { return _isNavigationButtonsVisible; }
      private set { SetProperty(ref _isNavigationButtonsVisible, value, "IsNavigationButtonsVisible"); }
    }
    /// <summary>
    /// Plain string concatenation with no separator added: base "a/" and initial "b" give "a/b",
    /// and base "a" with initial "b" gives "ab". A null part counts as empty, so with both unset
    /// the result is an empty string.
    /// </summary>
    public string EffectiveUrl
    {
      get { return BaseUrl + InitialUrl; }
    }


    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        case EExpress.Http_BaseUrl:
          this.BaseUrl = node.GetValue<string>();
          break;

        case EExpress.Http_InitialUrl:
          this.InitialUrl = node.GetValue<string>();
          break;

        case EExpress.Http_ShowUrl:
          this.IsUrlVisible = node.GetValue<Boolean>();
          break;

        case EExpress.Http_UrlEditable:
          this.IsUrlEditable = node.GetValue<Boolean>();
          break;

        case EExpress.Http_ShowNavigationButtons:
          this.IsNavigationButtonsVisible = node.GetValue<Boolean>();
          break;

        default:
          return base.ReadExpressAttribute(node, context);
      }
      return true;
    }
  }
}
