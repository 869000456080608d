/*
 * Keeps the player's progress in one persistent DataSaver instance and writes it to, or reads it
 * from, a JSON file per slot and name under the persistent data folder. DSSerializer is the flat
 * form that goes to disk. The location dictionary is turned into name#flag strings, a form Unity's
 * JsonUtility can write, and LoadFromJson splits them back. LoadQuestsFromjson can also replace
 * the quests with those in the Quests resource file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class DSSerializer
{
    public string LastLoc;
    public string Map;
    public Langs Lang;
    public List<QuestMemo> Quests;
    public List<string> Locations;  // name#isOpened

    /// <summary>
    /// These defaults stay whenever the JSON being read lacks a field. For example, a Quests
    /// resource file with no LastLoc leaves it as none.
    /// </summary>
    public DSSerializer()
    {
        LastLoc = "none";
        Map = string.Empty;
        Quests = new List<QuestMemo>();
        Locations = new List<string>();
    }
}

public class DataSaver : MonoBehaviour
{
    public static DataSaver DSREf = null;

    public Langs Lang;
    public int SaveSlot;
    public string Map;
    public string LastLoc;
    public List<QuestMemo> Quests;
    public Dictionary<string, bool> LocationSaver;

    void Awake()
    {
        if (DSREf != null)
        {
            Debug.Log("copy found");
            DestroyImmediate(this.gameObject);
        }
        else
        {
            DSREf = this;
            LocationSaver = new Dictionary<string, bool>();
            DontDestroyOnLoad(this);
        }
    }

    public void SaveLoc(string name, bool isOpened)
    {
        LocationSaver[name] = isOpened;
    }

    public void LoadQuestsFromjson()
    {
        TextAsset mydata = (TextAsset)Resources.Load("Quests", typeof(TextAsset));
        DSSerializer DSS = new DSSerializer();
        JsonUtility.FromJsonOverwrite(mydata.ToString(), DSS);
        Quests = DSS.Quests;
    }

    public void SaveToJson(string name)
    {
        DSSerializer DSS = new DSSerializer();
        DSS.LastLoc = LastLoc;
        // Map is taken from the active scene at save time, so the saved map is whichever scene is
        // open, not an earlier value of the Map field.
        DSS.Map = Map = SceneManager.GetActiveScene().name;
        DSS.Lang = Lang;
        DSS.Quests = Quests;
        foreach (KeyValuePair<string, bool> kv in LocationSaver)
        {
            DSS.Locations.Add(kv.Key + "#" + kv.Value);
        }
        string json = JsonUtility.ToJson(DSS, true);
        // The saves/slot folder must already exist, since File.WriteAllText does not create
        // folders and throws instead.
        File.WriteAllText(Application.persistentDataPath + "/saves/" + SaveSlot + "/" + name + ".json", json);
    }

    public void LoadFromJson(string name)
    {
        DSSerializer DSS = new DSSerializer();
        string json = File.ReadAllText(Application.persistentDataPath + "/saves/" + SaveSlot + "/" + name + ".json");
        JsonUtility.FromJsonOverwrite(json, DSS);
        LastLoc = DSS.LastLoc;
        Map = DSS.Map;
        Lang = DSS.Lang;
        Quests = DSS.Quests;
        // Clearing first means a location missing from the file does not keep its state from
        // before the load.
        LocationSaver.Clear();
        foreach (string S in DSS.Locations)
        {
            // Each entry is split at '#', and bool.Parse reads the True or False that
            // bool.ToString wrote. For example, Cave#False sets LocationSaver["Cave"] to false.
            LocationSaver[S.Split('#')[0]] = bool.Parse(S.Split('#')[1]);
        }
    }
}
