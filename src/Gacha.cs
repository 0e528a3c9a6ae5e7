/*
 * An Item subtype with no fields or methods beyond those it inherits.
 */
using SimpleJSON;

public class Gacha : Item
{
    public Gacha()
    {
    }

}
