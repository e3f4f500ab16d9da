/// <summary>
/// Colour modes of server pictograms, as ImageUtility.GetColorMode returns them (the
/// "picsColors" setting): 1 is black and white.
/// </summary>
public static class ImageOverrideMode
{
    public const int Black35White = 1;
}
