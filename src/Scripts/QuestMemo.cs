using System.Collections.Generic;

[System.Serializable]
public class QuestMemo
{
    public string name;
    public int status;          // QuestStatus: 0 sleep, 1 active, 2 finished, 3 failed
    public List<string> Memo;   // one text per language, indexed by (int)Langs

    public QuestMemo()
    {
        name = string.Empty;
        status = (int)QuestStatus.SLEEP;
        Memo = new List<string>();
    }
}
