/// <summary>
/// What RenderCanvas does with the children of a given name before rendering.
/// </summary>
public class RenderCanvasOption
{
    public enum Option { enable, disable, destroyGameObject }

    public string childName;
    public Option option;

    public RenderCanvasOption(string childName, Option option)
    {
        this.childName = childName;
        this.option = option;
    }
}
