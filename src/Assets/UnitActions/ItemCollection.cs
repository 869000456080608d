/*
 * Holds the item list loaded from a JSON text resource and swaps in translated names. LoadFromJson
 * first overwrites Items from that resource, then reads name + "_res" as language records;
 * wherever an item's ShortName or Desc equals a record's ID, it takes that record's text for the
 * given language index. FindItem returns the first item with that iName, or null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemCollection
{
    public List<PocketItem> Items;

    public ItemCollection()
    {
        Items = new List<PocketItem>();
    }

    public PocketItem FindItem(string N)
    {
        foreach (PocketItem PI in Items)
        {
            if (PI.iName.Equals(N))
            {
                return PI;
            }
        }
        return null;
    }

    public void LoadFromJson(string name, int lang)
    {
        TextAsset mydata = (TextAsset)Resources.Load(name, typeof(TextAsset));
        if (mydata == null)
        {
            Debug.Log("Could not load text asset " + name);
            return;
        }
        JsonUtility.FromJsonOverwrite(mydata.ToString(), this);
        //вставляем перевод
        TextAsset localized_data = (TextAsset)Resources.Load(name + "_res", typeof(TextAsset));
        if (localized_data == null)
        {
            Debug.Log("Could not load text asset " + name + "_res");
            return;
        }
        OptionLanguageRecordFile languageidtable = new OptionLanguageRecordFile();
        JsonUtility.FromJsonOverwrite(localized_data.ToString(), languageidtable);
        foreach (OptionLanguageRecord ORL in languageidtable.DialogMultiLang)
        {
            // Records with no text for this language index are skipped, so those fields keep what
            // the JSON gave them.
            if (lang < ORL.Texts.Count)
            {
                foreach (PocketItem PI in Items)
                {
                    if (PI.ShortName.Equals(ORL.ID.ToString()))
                    {
                        // Takes the piece after the first '#', so a text "7#Sword" gives Sword.
                        PI.ShortName = ORL.Texts[lang].Split('#')[1];
                    }
                    if (PI.Desc.Equals(ORL.ID.ToString()))
                    {
                        PI.Desc = ORL.Texts[lang].Split('#')[1];
                    }
                }
            }
        }
    }
}
