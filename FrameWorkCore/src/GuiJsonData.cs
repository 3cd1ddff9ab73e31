/// <summary>
/// Container with a background and a JSON data.
/// </summary>
public class GuiJsonData : GuiContainer
{
    private JsonResource mJSON;


    public Ref JsonId
    {
        get { return new Ref(mJSON); }
        set { ResourceRef(ref mJSON, value); }
    }


    /// <summary>
    /// Null when no JSON resource is assigned.
    /// </summary>
    public JsonRead Json
    {
        get { return mJSON?.JSON; }
    }


    protected GuiJsonData() {}
}
