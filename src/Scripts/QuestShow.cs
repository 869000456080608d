/*
 * Builds a list of quest lines from DataSaver's quest records, marked by status, and writes it
 * into this object's Text every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestShow : MonoBehaviour
{

    private Text QTexts;
    private List<string> Quests;

    // Start is called before the first frame update
    void Start()
    {
        Quests = new List<string>();
        QTexts = GetComponent<Text>();
    }

    public void UpdateQuestStatus(List<QuestMemo> QM)
    {
        
        // The list is rebuilt on each call, and JGlobal calls this every frame while the map is
        // shown.
        Quests.Clear();
        
        foreach (QuestMemo q in QM)
        {
            // Active, finished and failed quests get [ ], [V] and [X]; quests with any other
            // status are left out. The memo is indexed by the current language.
            if (q.status == QuestStatus.ACTIVE)
                Quests.Add("[ ] "+q.Memo[(int)DataSaver.DSREf.Lang]);
            if (q.status == QuestStatus.FINISHED)
                Quests.Add("[V] " + q.Memo[(int)DataSaver.DSREf.Lang]);
            if (q.status == QuestStatus.FAILED)
                Quests.Add("[X] " + q.Memo[(int)DataSaver.DSREf.Lang]);
        }
    }
    
    // Update is called once per frame

    void Update()
    {
        // The text is rebuilt from the list every frame.
        QTexts.text = string.Empty;
        foreach (string q in Quests) {
            QTexts.text += q + "\n";
        }
    }
}
