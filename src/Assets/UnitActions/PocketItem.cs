/// <summary>
/// A serializable stack of one item kind: names, description, charms, count and cost; Clone makes a
/// shallow memberwise copy.
/// </summary>
[System.Serializable]
public class PocketItem
{
    public string iName;
    public string ShortName;
    public string Desc;
    public string Charms;   // comma list: weapon, block, armor
    public int Qnty;
    public int Cost;

    public PocketItem()
    {
        iName = ShortName = Desc = Charms = string.Empty;
        Qnty = 1;
        Cost = 0;
    }

    public PocketItem Clone()
    {
        return (PocketItem)MemberwiseClone();
    }
}
