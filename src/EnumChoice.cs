/*
 * Pairs a name with a VoidMethod callback, given to the constructor or set later.
 */
using PELVIREX;

public class EnumChoice
{
    public string name;
    public VoidMethod method;

    public EnumChoice()
    {
    }

    public EnumChoice(string name, VoidMethod method)
    {
        this.name = name;
        this.method = method;
    }
}
