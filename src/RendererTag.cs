using UnityEngine;

/// <summary>
/// Marks an element for RenderCanvas: with RenderIgnore it is left out of rendered pictures.
/// </summary>
public class RendererTag : MonoBehaviour
{
    public enum TagOption { RenderIgnore }

    public TagOption option;
}
