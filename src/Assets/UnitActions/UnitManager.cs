/*
 * Saves and restores every managed unit as JSON in one of three save-slot folders. UnitSaver
 * flattens a Unit into names and counts; USSerializer wraps the list because JsonUtility needs an
 * object at the root. UnitManager is a scene-persistent singleton that loads the item catalog for
 * the chosen language, gathers the Unit components under its first child, and initializes each
 * one. On load, saved records are matched to live units by Name, and records with no match are
 * skipped.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class UnitSaver
{
    public string Name;
    public List<string> Items;
    public List<string> WearedItems;
    public int HP;
    public List<string> Scars;
    public List<string> Options;
    public int coins;

    /// <summary>
    /// HP starts at 1 so that a record deserialized without an HP value does not leave a unit at
    /// zero.
    /// </summary>
    public UnitSaver()
    {
        Name = string.Empty;
        Items = new List<string>();
        WearedItems = new List<string>();
        Options = new List<string>();
        Scars = new List<string>();
        HP = 1;
    }
    public void FillFromUnit(Unit u)
    {
        Name = u.Name;
        foreach (PocketItem PI in u.BackPack)
        {
            // Backpack stacks are stored as name#qty, the same format Unit.Init parses; worn items
            // are stored by name only.
            Items.Add(PI.iName + "#" + PI.Qnty);
        }
        foreach (PocketItem PI in u.WearedSlots)
        {
            WearedItems.Add(PI.iName);
        }
        if (u.Coins != null)
        {
            coins = u.Coins.Qnty;
        }
        else
        {
            coins = 0;
        }
        foreach (KeyValuePair<string, bool> kv in u.OptionsMemory)
        {
            // Only options whose value is true are kept, so a false option and a missing option
            // restore the same way.
            if (kv.Value)
            {
                Options.Add(kv.Key);
            }
        }
        HP = u.HP;
        // This assigns the unit's own list, so the saver shares it rather than holding a snapshot.
        Scars = u.Scars;
    }

    /// <summary>
    /// Replaces the unit's inventory: DropNaked clears it first, then items, gold, worn items,
    /// options, HP and scars are rebuilt from this record using the catalog iw.
    /// </summary>
    public void FillToUnit(Unit u, ItemCollection iw)
    {
        u.Name = this.Name;
        u.DropNaked();
        foreach (string S in Items)
        {
            string Sx = string.Empty;
            int Q = 1;
            // An unparsable quantity gives 0 here, whereas Unit.Init falls back to 1.
            if (S.IndexOf('#') != -1)
            {
                Sx = S.Split('#')[0];
                if (!int.TryParse(S.Split('#')[1], out Q))
                {
                    Q = 0;
                }
            }
            if (iw != null && iw.Items != null)
            {
                foreach (PocketItem PI in iw.Items)
                {
                    if (PI.iName.Equals(Sx))
                    {
                        u.AddItem(PI, Q);
                        break;
                    }
                }
            }
        }
        // AddGold ignores zero, so an empty purse leaves the zeroed balance from DropNaked.
        u.AddGold(coins);
        foreach (string S in WearedItems)
        {
            // Each worn name is added to the backpack and then worn, the same pattern Unit.Init
            // uses.
            if (iw.Items != null)
            {
                foreach (PocketItem PI in iw.Items)
                {
                    if (PI.iName.Equals(S))
                    {
                        u.AddItem(PI, 1);
                        u.Wear(PI);
                    }
                }
            }
        }
        // Restored options are set to true or added; options already true on the unit are kept.
        foreach (string S in Options)
        {
            if (u.OptionsMemory != null)
            {
                if (u.OptionsMemory.ContainsKey(S))
                {
                    u.OptionsMemory[S] = true;
                }
                else
                {
                    u.OptionsMemory.Add(S, true);
                }
            }
        }

        u.HP = HP;
        u.Scars = Scars;
    }

}

[System.Serializable]
public class USSerializer
{
    public List<UnitSaver> LUS;
    public USSerializer()
    {
        LUS = new List<UnitSaver>();
    }
}
/// <summary>
/// Keeps the unit roster and the item catalog. SaveSlot selects the folder used by SaveToJson and
/// LoadFromJson.
/// </summary>
public class UnitManager : MonoBehaviour
{
    public static UnitManager UMref = null;

    public int SaveSlot;
    public int LangNum;
    public ItemCollection IW;
    public List<Unit> Units;

    public Unit GetUnitByName(string Name)
    {
        Unit R = null;
        if (Units != null)
        {
            foreach (Unit U in Units)
            {
                if (U.Name.Equals(Name))
                {
                    R = U;
                    break;
                }
            }
        }
        return R;
    }

    void Awake()
    {
        // A second instance, e.g. from reloading the scene that holds this object, destroys itself
        // at once, so UMref always points to the first one.
        if (UMref != null)
        {
            Debug.Log("copy found");
            DestroyImmediate(this.gameObject);
        }
        else
        {
            UMref = this;
            DontDestroyOnLoad(this);
        }
    }

    /// <summary>
    /// Reloads the item catalog in the new language and re-runs Init on every unit, so unsaved
    /// inventory changes are lost.
    /// </summary>
    public void ChangeLang(Langs l)
    {
        // The enum ordinal is the language index, e.g. RUS gives 1.
        LangNum = (int)l;
        IW = new ItemCollection();
        IW.LoadFromJson("ItemRoster", LangNum);
        // The true argument includes inactive units, which are then activated.
        transform.GetChild(0).GetComponentsInChildren<Unit>(true, Units);
        foreach (Unit u in Units)
        {
            u.gameObject.SetActive(true);
            u.Init(IW);
        }
    }

    /// <summary>
    /// Defaults to slot 1 and language 0 until StartClick changes them.
    /// </summary>
    void Start()
    {
        SaveSlot = 1;
        LangNum = 0;
        IW = new ItemCollection();
        IW.LoadFromJson("ItemRoster", LangNum);
        transform.GetChild(0).GetComponentsInChildren<Unit>(true, Units);
        foreach (Unit u in Units)
        {
            u.gameObject.SetActive(true);
            u.Init(IW);
        }
    }

    public void SaveToJson(string name)
    {
        USSerializer USS = new USSerializer();
        foreach (Unit u in Units)
        {
            UnitSaver US = new UnitSaver();
            US.FillFromUnit(u);
            USS.LUS.Add(US);
        }
        string json = JsonUtility.ToJson(USS, true);
        // The path is persistentDataPath/saves/<SaveSlot>/<name>.json; File.WriteAllText throws if
        // the slot folder does not exist, which StartClick creates at launch.
        File.WriteAllText(Application.persistentDataPath + "/saves/" + SaveSlot + "/" + name + ".json", json);
    }

    /// <summary>
    /// StreamReader throws if the slot has no such file, so callers should check that the file
    /// exists before loading.
    /// </summary>
    public void LoadFromJson(string name)
    {
        USSerializer USS = new USSerializer();
        StreamReader reader = new StreamReader(Application.persistentDataPath + "/saves/" + SaveSlot + "/" + name + ".json");
        string json = reader.ReadToEnd();
        reader.Close();
        // Overwrites a fresh wrapper, so the list holds only what the file contains.
        JsonUtility.FromJsonOverwrite(json, USS);
        foreach (UnitSaver us in USS.LUS)
        {
            foreach (Unit u in Units)
            {
                if (u.Name.Equals(us.Name))
                {
                    us.FillToUnit(u, IW);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reloads the catalog on any frame where it is missing.
    /// </summary>
    void Update()
    {
        if (IW == null)
        {
            IW = new ItemCollection();
            IW.LoadFromJson("ItemRoster", LangNum);
        }
        if (Units == null)
        {
            transform.GetChild(0).GetComponentsInChildren<Unit>(Units);
            foreach (Unit u in Units)
            {
                u.gameObject.SetActive(true);
                u.Init(IW);
            }
        }
    }
}
