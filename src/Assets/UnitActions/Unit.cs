/*
 * Holds one character's state: a backpack of item stacks, up to three worn items, a separate coin
 * stack, HP, scars and a memory of options. Init must run before the other members, because it
 * creates the lists and the Coins stack that most methods dereference. Items are matched by iName
 * against a template collection; adding clones a template and merges it into an existing stack of
 * the same name. Wearing moves one unit from the backpack into WearedSlots, and taking off moves
 * it back. Coins never enter the backpack; every add and remove path routes them to the Coins
 * stack instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Unit : MonoBehaviour
{
    public JUnitSO JU;

    public List<string> Scars;
    public List<PocketItem> BackPack;
    public List<PocketItem> WearedSlots;
    private ItemCollection ItemSpawner;
    public PocketItem Coins;

    public Dictionary<string, bool> OptionsMemory;

    private Animator Anm;
    private Transform UMHidder;
    public bool isChangedStats;
    public string Name;

    private int LastWeared;

	public PocketItem Selected;
    public int HP;

    void Awake()
    {

    }

    /// <summary>
    /// HP is clamped at zero, e.g. HP 5 wounded by 8 becomes 0; a negative n raises HP with no
    /// upper cap.
    /// </summary>
    public void WoundMe(int n)
    {
        HP -= n;
        if (HP < 0)
        {
            HP = 0;
        }
    }
    public void GetAnimator()
    {
        Anm = GetComponent<Animator>();
    }

    /// <summary>
    /// Maps 0 to arm, 1 to head, 2 to leg; any other value, including negatives, gives torso.
    /// </summary>
    public string GetWoundPlace(int i)
    {
        string place = string.Empty;

        switch (i)
        {
            case 0:
                place = "arm";
                break;
            case 1:
                place = "head";
                break;
            case 2:
                place = "leg";
                break;
            case 3:
            default:
                place = "torso";
                break;
        }
        return place;
    }
    
    /// <summary>
    /// Resets the unit to its JUnitSO defaults and discards any previous inventory, HP, scars and
    /// options, so it is called again on every language change.
    /// </summary>
    public void Init(ItemCollection BasePocketItemCollection)
    {
        ItemSpawner = BasePocketItemCollection;
        Name = JU.Name;
        if (Name.Equals(string.Empty))
        {
            Name = this.name;
        }
        Selected = null;
        LastWeared = 0;
        isChangedStats = true;
        BackPack = new List<PocketItem>();
        WearedSlots = new List<PocketItem>();
        GetAnimator();
        OptionsMemory = new Dictionary<string, bool>();
        HP = JU.Health;
        Scars = new List<string>();

        //заполнение пакета
        foreach (string S in JU.PrePocketItems)
        {
            // Entries take the form name#qty, e.g. "rope#3" gives rope with quantity 3; no '#' or
            // an unparsable quantity gives 1.
            int Q = 1;
            string Sx = S;
            if (S.IndexOf('#') != -1)
            {
                Sx = S.Split('#')[0];
                if (!int.TryParse(S.Split('#')[1], out Q))
                {
                    Q = 1;
                }
            }
            // Names not found in the collection are skipped silently.
            if (BasePocketItemCollection != null && BasePocketItemCollection.Items != null)
            {
                foreach (PocketItem PI in BasePocketItemCollection.Items)
                {
                    if (PI.iName.Equals(Sx))
                    {
                        AddItem(PI, Q);
                        break;
                    }
                }
            }
        }

        //заполнение пакета
        foreach (string S in JU.PreWearedItems)
        {
            // Each pre-worn item is first added to the backpack so that Wear can find it there and
            // move it.
            if (BasePocketItemCollection != null && BasePocketItemCollection.Items != null)
            {
                foreach (PocketItem PI in BasePocketItemCollection.Items)
                {
                    if (PI.iName.Equals(S))
                    {
                        AddItem(PI, 1);
                        Wear(PI);
                        break;
                    }
                }
            }
        }

        // Requires the collection to contain an item named "coins"; it is cloned so the unit's
        // balance does not change the template.
        Coins = BasePocketItemCollection.FindItem("coins").Clone();
        Coins.Qnty = JU.StartGold;
        // Remembers the original parent so ParentBack can restore it after the unit is reparented
        // elsewhere.
        UMHidder = this.transform.parent;
        Debug.Log(Name + " init");
    }
    public void ParentBack()
    {
        this.transform.parent = UMHidder;
    }
    void Start()
    {
    }

    public void AnmPlay(string S)
    {
        if (Anm != null)
        {
            Anm.SetTrigger(S);
        }
    }
    void Update()
    {
    }

    public void WearBase()
    {

    }

	/// <summary>
	/// Clears both lists and zeroes the gold but keeps the Coins object, so later AddItem calls can
	/// still compare against its name.
	/// </summary>
	public void DropNaked()
	{
		BackPack.Clear();
        WearedSlots.Clear();
        if(Coins!=null)
        {
            Coins.Qnty=0;
        }
	}

    /// <summary>
    /// The stack leaves the backpack only when its quantity becomes exactly zero.
    /// </summary>
    public void DropItem(int Q)
    {
        if (Selected != null)
        {
            Selected.Qnty -= Q;
            if(Selected.Qnty==0)
            {
                BackPack.Remove(Selected);
            }
        }
    }

    /// <summary>
    /// Finds the backpack stack by name. When three items are already worn, the third slot (index
    /// 2) goes back to the backpack first, which keeps at most three worn items.
    /// </summary>
    public void Wear(PocketItem itm)
    {
        foreach (PocketItem PI in BackPack)
        {
            if (itm.iName.Equals(PI.iName))
            {
                if (WearedSlots.Count > 2)
                {
                    TakeOff(2);
                }
                // The worn entry is the backpack stack object itself, which RemoveItem then
                // decrements by one.
                WearedSlots.Add(PI);
                RemoveItem(PI.iName, 1);
                break;
            }
        }
    }

    public void Wear(string N)
    {
        foreach (PocketItem PI in BackPack)
        {
            if (N.Equals(PI.iName))
            {
                if (WearedSlots.Count > 2)
                {
                    TakeOff(2);
                }
                WearedSlots.Add(PI);
                RemoveItem(PI.iName, 1);
                break;
            }
        }
    }

    /// <summary>
    /// Wears the Selected item directly, without checking that it is in the backpack.
    /// </summary>
    public void Wear()
    {
        if (Selected != null)
        {
            if (WearedSlots.Count > 2)
            {
                TakeOff(2);
            }
            WearedSlots.Add(Selected);
            RemoveItem(Selected, 1);
        }
    }

    public void TakeOff()
    {
        if (Selected != null)
        {
            AddItem(Selected, 1);
            WearedSlots.Remove(Selected);
        }
    }

    /// <summary>
    /// Out-of-range indexes do nothing.
    /// </summary>
    public void TakeOff(int N)
    {
        if (N < WearedSlots.Count)
        {
            PocketItem PI = WearedSlots[N];
            AddItem(PI, 1);
            WearedSlots.Remove(PI);
        }
    }
	public void TakeOff(string N)
    {
        foreach(PocketItem PI in WearedSlots)
        {
            if(N.Equals(PI.iName))
            {
                AddItem(PI, 1);
                WearedSlots.Remove(PI);
                break;
            }
        }
    }

    /// <summary>
    /// Removes the first stack with a matching name whatever its quantity.
    /// </summary>
    public void DropItem(PocketItem i)
    {
        foreach (PocketItem PI in BackPack)
        {
            if (PI.iName.Equals(i.iName))
            {
                BackPack.Remove(PI);
                break;
            }
        }
    }

    /// <summary>
    /// Coins cannot be spawned this way, and unknown names are ignored.
    /// </summary>
    public void SpawnItem(string s, int Q)
    {
        if (!s.Equals(Coins.iName))
        {
            PocketItem pi = ItemSpawner.FindItem(s);
            if (pi != null)
            {
                AddItem(pi, Q);
            }
        }
    }

    /// <summary>
    /// Returns the clone even when it was merged into an existing stack, so the returned object may
    /// not be the one held in the backpack.
    /// </summary>
    public PocketItem AddItem(PocketItem I, int Q)
    {
        if (!I.iName.Equals(Coins.iName))
        {
            PocketItem clone = I.Clone();
            clone.Qnty = Q;
            bool flag = false;
            foreach (PocketItem PI in BackPack)
            {
                if (PI.iName.Equals(clone.iName))
                {
                    PI.Qnty += clone.Qnty;
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                BackPack.Add(clone);
            }
            return clone;
        }
        // Coin additions bypass the backpack and go straight to the Coins stack.
        Coins.Qnty += Q;
        return Coins;
    }
    /// <summary>
    /// Returns true in every case. Quantities can go below zero, and any stack at zero or below is
    /// then purged from the backpack.
    /// </summary>
    public bool RemoveItem(PocketItem N, int Q)
    {
        bool OK = false;
        if (!N.Equals(Coins))
        {
            OK = true;
            N.Qnty -= Q;
            BackPack.RemoveAll(x => x.Qnty <= 0);
        }
        else
        {
            Coins.Qnty -= Q;
            OK = true;
        }
        return OK;
    }

    /// <summary>
    /// Walks every stack with that name. A stack larger than Q is reduced and the walk stops;
    /// otherwise the stack is zeroed and the rest carries on, e.g. stacks 2 and 4 with Q 5 end as 0
    /// and 1. Returns true if any stack matched; coin removals always return true.
    /// </summary>
    public bool RemoveItem(string N, int Q)
    {
        bool OK = false;
        if (!N.Equals(Coins.iName))
        {
            foreach (PocketItem PI in BackPack)
            {
                if (PI.iName.Equals(N))
                {
                    if (PI.Qnty > Q)
                    {
                        PI.Qnty -= Q;
                        OK = true;
                        break;
                    }
                    else
                    {
                        OK = true;
                        Q = Q - PI.Qnty;
                        PI.Qnty = 0;
                    }
                }
            }
            // Empty stacks are removed by moving the last element into their place, so backpack
            // order changes; i-- rechecks the element that was moved in.
            for (int i = 0; i < BackPack.Count; i++)
            {
				if(BackPack[i].Qnty<=0)
                {
                    BackPack[i] = BackPack[BackPack.Count-1];
                    BackPack.RemoveAt(BackPack.Count-1);
                    i--;
                }
            }
        }
        else
        {
            Coins.Qnty -= Q;
            OK = true;
        }
        return OK;
    }

    /// <summary>
    /// Credits Q times price, then removes Q from the Selected stack.
    /// </summary>
    public void SellItem(int price, int Q, ItemCollection IW)
    {
        Coins.Qnty += Q * price;
        RemoveItem(Selected, Q);
    }

    public List<string> GetItems()
    {
        List<string> R = new List<string>();
        foreach (PocketItem PI in BackPack)
        {
            R.Add(PI.iName);
        }
        return R;
    }

    public int GetCount(PocketItem pi)
    {
        return GetCount(pi.iName);
    }

    /// <summary>
    /// Returns the quantity of the last matching stack, or 0 when none matches.
    /// </summary>
    public int GetCount(string N)
    {
        int Q = 0;
        foreach (PocketItem PI in BackPack)
        {
            if (PI.iName.Equals(N))
            {
                Q = PI.Qnty;
            }
        }
        return Q;
    }

    /// <summary>
    /// The cost is deducted whether or not the item is found, with no balance check.
    /// </summary>
    public void BuyItem(string In, ItemCollection IW, int Q, int price)
    {
        PocketItem finder = IW.FindItem(In);
        if (finder != null)
        {
            AddItem(finder, Q);
        }
        Coins.Qnty -= price * Q;
    }
    /// <summary>
    /// Non-positive amounts are ignored.
    /// </summary>
    public void AddGold(int g)
    {
        if (g > 0)
        {
            Coins.Qnty += g;
        }
    }
    /// <summary>
    /// Nothing happens unless 0 &lt; g &lt;= current gold.
    /// </summary>
    public void RemoveGold(int g)
    {
        if (g <= Coins.Qnty && g > 0)
        {
            Coins.Qnty -= g;
        }
    }
    public int GetGold()
    {
        return Coins.Qnty;
    }

    public string GetItemSel()
    {
        if (Selected != null)
        {
            return Selected.iName;
        }
        else
        {
            return string.Empty;
        }
    }

    public int GetPrice()
    {
        if (Selected != null)
        {
            return Selected.Cost;
        }
        else
        {
            return 0;
        }
    }
	/// <summary>
	/// Only increases an existing stack; a name with no stack is ignored.
	/// </summary>
	public void AddItemQnt(string In, int Q)
	{
        foreach (PocketItem PI in BackPack)
        {
            if (PI.iName.Equals(In))
            {
                PI.Qnty += Q;
                break;
            }
        }
    }
}
