/// <summary>
/// Values of Pictogram.type (see EditData: 0 other, 1 noun, 2 verb, 3 adjective, 11 person).
/// </summary>
public static class PictogramType
{
    public const int adjective = 3;
}
