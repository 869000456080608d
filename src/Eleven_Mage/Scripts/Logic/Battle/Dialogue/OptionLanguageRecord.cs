/*
 * Serializable record of an ID, starting at -1, and a list of text strings.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OptionLanguageRecord
{
    public List<string> Texts;
    public int ID;

    public OptionLanguageRecord()
    {
        Texts = new List<string>();
        ID = -1;
    }
}
