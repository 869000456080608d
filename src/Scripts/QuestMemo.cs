using System.Collections.Generic;

[System.Serializable]
public class QuestMemo
{
    public string name;
    public QuestStatus status;
    public List<string> Memo;   // one text per language, indexed by (int)Langs

    public QuestMemo()
    {
        name = string.Empty;
        // A new memo starts as SLEEP with no texts.
        status = QuestStatus.SLEEP;
        Memo = new List<string>();
    }
}
