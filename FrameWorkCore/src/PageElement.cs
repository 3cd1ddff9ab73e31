/// <summary>
/// Ties an element to an optional Page: it loops while the page is visible and enabled, and renders
/// while the page is visible with alpha above zero.
/// </summary>
public class PageElement : BaseElement
{
    public Ref PageId
    {
        get { return new Ref(mPage); }
        set { ElementRef(ref mPage, value); }
    }

    protected Page mPage;

    protected override bool Loopable { get { return mPage == null || mPage.Visible && !mPage.Disabled; } }
    protected override bool Renderable { get { return mPage == null || mPage.Visible && mPage.Alpha > 0; } }

	protected PageElement() { }
}
