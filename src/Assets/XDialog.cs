/*
 * Runs branching conversations loaded from JSON text assets. JDialogManager reads a JDialog,
 * replaces numeric text IDs with translations, and keeps the state of the current turn.
 * JDialogClass drives that manager from Unity input and a coroutine. A turn starts when an option
 * (the intro first) is copied into PhrasesStack and ActionStack by IterateDialog. The Phrasal
 * coroutine then prints the phrases in chunks of up to 80 characters through ShowText, runs the
 * queued actions with DoActions, and rebuilds ActiveOptions from each option's conditions. The
 * player moves the highlight with MoveSel and confirms with SetSel or BigClick, which starts the
 * next turn; END, a matched GOTO or MAP set isEnded, after which no new turn starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
/// <summary>
/// JsonUtility.FromJsonOverwrite fills this wrapper from the dialog's "_res" asset in LoadFromJson.
/// Each record's ID is compared with texts that hold a bare number.
/// </summary>
[System.Serializable]
public class OptionLanguageRecordFile
{
    public List<OptionLanguageRecord> DialogMultiLang;
    public OptionLanguageRecordFile()
    {
        // FromJsonOverwrite keeps fields that the JSON lacks, so a file without DialogMultiLang
        // leaves this empty list and the translation loop runs zero times.
        DialogMultiLang = new List<OptionLanguageRecord>();
    }
}
/// <summary>
/// Dialog data as filled by JsonUtility. Its desc, phrase texts and option selectionText may hold
/// numeric IDs that LoadFromJson swaps for translated text.
/// </summary>
[System.Serializable]
public class JDialog
{
    public int ID;
    public string name;
    public string desc;
    public Color MyColor;        //Important: unity uses RGB format in floats, totaly 0..1 in float
    public JOption Intro;
    public List<JOption> Options;
    public Langs LangNum;
    /// <summary>
    /// These defaults remain when no dialog asset loads, so CurrentDialog, Intro and Options are
    /// non-null even for a missing file.
    /// </summary>
    public JDialog()
    {
        Intro = new JOption();
        ID = -1;
        name = "none";
        Options = new List<JOption>();
    }
}

/// <summary>
/// Holds the state of one running conversation. JDialogClass builds a new one in each LoadDiag and
/// assigns its public UI and world fields (Units, ItemLib, Locs, MCcontrol, texts, bubbles).
/// DoActions and CheckCase read those fields directly.
/// </summary>
public class JDialogManager
{
    public List<Location> Locs;
    public MapControl MCcontrol;
    public JDialog CurrentDialog;
    /// <summary>
    /// Option highlighted by MoveSel, or the Intro set by ShowIntro. IterateDialog consumes it and
    /// sets it back to null.
    /// </summary>
    public JOption CurOption;    
    /// <summary>
    /// Options whose conditions passed in the last CollectOptions, kept in CurrentDialog.Options
    /// order. CurSel indexes into this list.
    /// </summary>
    public List<JOption> ActiveOptions;
    public List<JAction> ActionStack;
    public List<JPhrase> PhrasesStack;
    /// <summary>
    /// A value of -1 means nothing is highlighted. IterateDialog resets it to -1 at each turn.
    /// </summary>
    public int CurSel;
    /// <summary>
    /// Set by END, a matched GOTO and MAP, and never cleared by this manager. Once set, StepDialog
    /// starts no further turn.
    /// </summary>
    public bool isEnded;
    public Text FT;
    public Text PT;
    public Image Pbubl;
    public Image Fbubl;
    /// <summary>
    /// Emotion of the current phrase, cast to int and used as an index into Bubles.
    /// </summary>
    int PEmo;
    int FEmo;
    public List<Sprite> Bubles;
    public Text Msgs;
    /// <summary>
    /// False while ShowText is printing chunks, and true once the phrase queue is empty.
    /// UpdateTextes draws options only while it is true.
    /// </summary>
    public bool isReadyToSel;
    public bool isFight;
    /// <summary>
    /// Set by SHP. It is cleared by ATTK and whenever a batch of actions ends the dialog. BigClick
    /// ignores clicks while it is set.
    /// </summary>
    public bool isShop;
    /// <summary>
    /// Unprinted remainder of the phrase being shown. When it is empty, the next ShowText call
    /// takes a new phrase from PhrasesStack.
    /// </summary>
    private string phrasalCollector;
    /// <summary>
    /// Teller of that phrase. "foe" prints to FT; any other value prints to PT.
    /// </summary>
    private string phrasalTarget;
    public List<Unit> Units;
    public List<PocketItem> ItemLib;
    /// <summary>
    /// Units resolved for the recipient names "foe" and "player"; SetFoe and SetPlayer assign them.
    /// </summary>
    Unit Foe;
    Unit Player;
    DataSaver DS;

    public JDialogManager(DataSaver ds)
    {
        DS = ds;
        phrasalCollector = string.Empty;
        phrasalTarget = "player";
        CurOption = null;    
        isReadyToSel = true;
        isEnded = false;
        CurSel = -1;
        ActiveOptions = new List<JOption>();
        ActionStack = new List<JAction>();
        PhrasesStack = new List<JPhrase>();
    }
    public void SetPlayer(Unit P)
    {
        Player = P;
    }
    public void SetFoe(Unit F)
    {
        Foe = F;
    }
    public void BindLocs(MapControl MC)
    {
        MCcontrol = MC;
    }
    /// <summary>
    /// Moves the highlight by n and makes that option CurOption. A result below 0 snaps to the last
    /// index and one at or past Count snaps to 0, so any n gives a valid index. For example, with 3
    /// options, n = 1 from -1 gives 0, and n = -1 from 0 gives 2. An empty list leaves CurSel and
    /// CurOption unchanged.
    /// </summary>
    public void MoveSel(int n)
    {
        if (ActiveOptions.Count > 0)
        {
            CurSel += n;
            if (CurSel < 0)
            {
                CurSel = ActiveOptions.Count - 1;
            }
            if (CurSel >= ActiveOptions.Count)
            {
                CurSel = 0;
            }
            CurOption = ActiveOptions[CurSel];
        }
    }
    /// <summary>
    /// Runs every queued action of the turn in list order, then rebuilds ActiveOptions. Because of
    /// that order, OPTN, GRUP and CSR changes from this batch already shape the new option list.
    /// Phrasal calls it once per turn, after the last chunk, even when the stack is empty.
    /// </summary>
    public void DoActions()
    {
        if (ActionStack.Count > 0)
        {
            // Shared by the TryParse calls below. int.TryParse writes 0 when the text is not a
            // number, so an unparseable ID acts as 0.
            int t_int = -1;
            int t_targetGroup = 0;
            foreach (JAction jc in ActionStack)
            {
                Unit targ = null;
                string s_targ = string.Empty;
                switch (jc.AType)
                {
                    // Recipient "player" maps to Player. Otherwise "foe" maps to Foe, and then the
                    // first Units entry whose Name equals the recipient replaces it, even for
                    // "foe". WND, MEM and GIVE resolve their target the same way. An unresolved
                    // recipient skips the action, and IDdonor names the animation passed to
                    // AnmPlay.
                    case ActionType.ANM:
                        s_targ = jc.IDrecipient;
                        if (jc.IDrecipient.Equals("player"))
                        {
                            targ = Player;
                        }
                        else
                        {
                            if (jc.IDrecipient.Equals("foe"))
                            {
                                targ = Foe;
                            }
                            foreach (Unit u in Units)
                            {
                                if (u.Name.Equals(s_targ))
                                {
                                    targ = u;
                                    break;
                                }
                            }
                        }
                        if (targ != null)
                        {
                            targ.AnmPlay(jc.IDdonor);
                        }
                        break;
                    case ActionType.WND:
                        s_targ = jc.IDrecipient;
                        if (jc.IDrecipient.Equals("player"))
                        {
                            targ = Player;
                        }
                        else
                        {
                            if (jc.IDrecipient.Equals("foe"))
                            {
                                targ = Foe;
                            }
                            foreach (Unit u in Units)
                            {
                                if (u.Name.Equals(s_targ))
                                {
                                    targ = u;
                                    break;
                                }
                            }
                        }
                        if (targ != null)
                        {
                            // IDdonor only gates the call: a negative number skips it, and
                            // non-numeric text parses as 0 and passes. isIt true passes Qnty to
                            // WoundMe, and false passes -Qnty. For example, isIt false with Qnty 3
                            // calls WoundMe(-3).
                            int.TryParse(jc.IDdonor, out t_int);
                            if (jc.isIt)
                            {
                                if (t_int >= 0)//amount of hp
                                {
                                    targ.WoundMe(jc.Qnty);
                                    Debug.Log("setting " + jc.IDrecipient + " " + jc.IDdonor + " wounds to" + jc.Qnty);
                                }
                            }
                            else
                            {
                                if (t_int >= 0)
                                {
                                    targ.WoundMe(-jc.Qnty);
                                }
                                Debug.Log("removing " + jc.IDrecipient + " " + jc.IDdonor + " wounds " + jc.Qnty);
                            }

                        }
                        break;
                    case ActionType.CSR:
                        // Sets isCaseOverEnabled on the option whose ID matches IDrecipient.
                        // CollectOptions then lists that option whenever its conditions pass,
                        // ignoring isEnabled.
                        int.TryParse(jc.IDrecipient, out t_int);
                        foreach (JOption jo in CurrentDialog.Options)
                        {
                            if (jo.ID == t_int)
                            {
                                Debug.Log(jo.ID + " overrided to" + jc.isIt);
                                jo.isCaseOverEnabled = jc.isIt;
                            }
                        }
                        break;
                    case ActionType.SHP:
                        isShop = true;
                        break;
                    // Casts Qnty to QuestStatus and applies it to every quest with that name. A
                    // name with no quest changes nothing.
                    case ActionType.QST:
                        foreach (QuestMemo qm in DS.Quests)
                        {
                            if (qm.name.Equals(jc.IDrecipient))
                            {
                                Debug.Log("Changing Quest" + jc.IDrecipient + "to " + jc.Qnty);
                                qm.status = (QuestStatus)jc.Qnty;
                            }
                        }
                        break;
                    // Only the first location with that name is used. The break leaves this inner
                    // loop only, so later actions still run. Without a match, isEnded stays as it
                    // was.
                    case ActionType.GOTO:
                        foreach (Location l in Locs)
                        {
                            if (l.Name.Equals(jc.IDrecipient))
                            {
                                Debug.Log("Traveling to " + jc.IDrecipient);
                                MCcontrol.GoTo(l, true);
                                isEnded = true;
                                break;
                            }
                        }
                        break;
                    case ActionType.MAP:
                        // Location state is written to DS before the scene named IDrecipient
                        // loads. The remaining actions in the list still run in this call.
                        Debug.Log("Changing Map to " + jc.IDrecipient);
                        MCcontrol.UpdateLocsToDS(DS);
                        UnityEngine.SceneManagement.SceneManager.LoadScene(jc.IDrecipient);
                        isEnded = true;
                        break;
                    // Stores isIt under the key IDdonor in the target's OptionsMemory, creating
                    // the dictionary on first use. CheckCase MEM passes only for a stored true, so
                    // storing false and never storing look the same there.
                    case ActionType.MEM:
                        Debug.Log("setting " + jc.IDrecipient + " " + jc.IDdonor + " memory to" + jc.isIt);
                        s_targ = jc.IDrecipient;
                        if (jc.IDrecipient.Equals("player"))
                        {
                            targ = Player;
                        }
                        else
                        {
                            if (jc.IDrecipient.Equals("foe"))
                            {
                                targ = Foe;
                            }
                            foreach (Unit u in Units)
                            {
                                if (u.Name.Equals(s_targ))
                                {
                                    targ = u;
                                    break;
                                }
                            }
                        }
                        if (targ != null)
                        {
                            if (targ.OptionsMemory == null)
                            {
                                targ.OptionsMemory = new Dictionary<string, bool>();
                            }
                            if (!(targ.OptionsMemory.ContainsKey(jc.IDdonor)))
                            {
                                targ.OptionsMemory.Add(jc.IDdonor, jc.isIt);
                            }
                            else
                            {
                                targ.OptionsMemory[jc.IDdonor] = jc.isIt;
                            }

                        }
                        break;
                    // Starts a fight and closes the shop but does not set isEnded by itself.
                    case ActionType.ATTK:
                        isFight = true;
                        isShop = false;
                        Debug.Log("End dialog,fight==============///");
                        break;
                    // "this" means MCcontrol.Destination. Any other name activates or deactivates
                    // every non-null location with that Name, saves it to DS and reports it in
                    // Msgs.
                    case ActionType.ULOK:
                        if (jc.IDrecipient.Equals("this"))
                        {
                            MCcontrol.Destination.Activate(jc.isIt);
                            DS.SaveLoc(MCcontrol.Destination.Name, jc.isIt);
                        }
                        else
                        {
                            foreach (Location l in Locs)
                            {
                                if (l != null)
                                {
                                    if (l.Name.Equals(jc.IDrecipient))
                                    {
                                        Msgs.text += "\nLocation " + jc.IDrecipient + "changed status";
                                        DS.SaveLoc(l.Name, jc.isIt);
                                        l.Activate(jc.isIt);
                                    }
                                }
                            }
                        }
                        break;
                    case ActionType.GRUP:
                        // Every option whose GroupID equals the parsed IDrecipient gets isEnabled
                        // = isIt.
                        int.TryParse(jc.IDrecipient, out t_int);
                        Debug.Log("setting " + jc.IDrecipient + " group to" + jc.isIt);
                        foreach (JOption jo in CurrentDialog.Options)
                        {
                            if (jo.GroupID == t_int)
                            {
                                jo.isEnabled = jc.isIt;
                                if (jc.isIt)
                                {
                                    t_targetGroup = t_int;
                                }
                            }
                        }
                        break;
                    // With isIt true, every ItemLib entry whose iName equals IDdonor is added Qnty
                    // times, so duplicate library entries add more than once. With isIt false,
                    // RemoveItem is called, and the loss is reported only when it returns true.
                    case ActionType.GIVE:
                        Debug.Log("giving " + jc.IDrecipient + " " + jc.IDdonor + " " + jc.Qnty + " items");
                        s_targ = jc.IDrecipient;
                        if (jc.IDrecipient.Equals("player"))
                        {
                            targ = Player;
                        }
                        else
                        {
                            if (jc.IDrecipient.Equals("foe"))
                            {
                                targ = Foe;
                            }
                            foreach (Unit u in Units)
                            {
                                if (u.Name.Equals(s_targ))
                                {
                                    targ = u;
                                    break;
                                }
                            }
                        }
                        if (targ != null)
                        {                                               
                            Debug.Log("Target: " + targ + " " + Foe.Name);
                            if (jc.isIt)
                            {
                                foreach (PocketItem item in ItemLib)
                                {
                                    
                                    if (item.iName.Equals(jc.IDdonor))
                                    {
                                        Debug.Log(targ+" "+item);
                                        Msgs.text += "\n " + targ + " get " + item.iName;
                                        targ.AddItem(item, jc.Qnty);
                                    }
                                }
                            }
                            else
                            {
                                if (targ.RemoveItem(jc.IDdonor, jc.Qnty))
                                {
                                    Msgs.text += "\n" + targ.Name + " lost " + jc.IDdonor + " " + jc.Qnty;
                                    Debug.Log("removed " + jc.IDrecipient + " " + jc.IDdonor + " " + jc.Qnty + " items");
                                }
                            }
                        }
                        break;
                    // Sets isEnabled on the option whose ID matches the parsed IDrecipient.
                    case ActionType.OPTN:
                        int.TryParse(jc.IDrecipient, out t_int);
                        foreach (JOption jo in CurrentDialog.Options)
                        {
                            if (jo.ID == t_int)
                            {
                                Debug.Log(jo.ID + " activated to" + jc.isIt);
                                jo.isEnabled = jc.isIt;
                            }
                        }
                        break;
                    case ActionType.END:
                        Debug.Log("End dialog==============///");
                        isEnded = true;
                        break;
                    // Action types not listed here are only logged.
                    default:
                        Debug.Log("doing nothing" + jc);
                        break;
                }
            }
        }
        // Ending the dialog overrides any SHP in the same batch, so BigClick is not left blocked
        // by a shop flag.
        if (isEnded)
        {
            isShop = false;
        }
        // CollectOptions only appends, so the list is cleared first.
        ActiveOptions.Clear();
        CollectOptions();
    }
    /// <summary>
    /// Prints the next chunk of the phrase queue and returns its length, which Phrasal turns into a
    /// display time. A return of 0 means the queue is empty, both text boxes are hidden and options
    /// may be shown. A phrase of 80 characters or fewer prints whole and is popped. A longer one is
    /// cut after the last space or newline within its first 80 characters, and the rest waits in
    /// phrasalCollector for the next call.
    /// </summary>
    public int ShowText()
    {
        Debug.Log("Showing texts " + PhrasesStack.Count);
        int syllableNumber = 0;
        int CPS = 80; //Characters per phrase
        int maxChars = CPS;
        if (PhrasesStack.Count == 0)
        {
            PT.gameObject.SetActive(false);
            FT.gameObject.SetActive(false);
            isReadyToSel = true;
        }
        else
        {
            string phrasalBit = string.Empty; //clear
            // Starting a new phrase records its teller and emotion. Both bubbles get the same
            // sprite, so Bubles needs an entry for every emotion value used.
            if (phrasalCollector.Length == 0)//if collectable meas the end of curr and movemovement to new phrase
            {
                phrasalCollector = PhrasesStack[0].Text;
                phrasalTarget = PhrasesStack[0].IDteller;
                PEmo = (int)PhrasesStack[0].ET;
                Pbubl.sprite = Bubles[PEmo];
                FEmo = (int)PhrasesStack[0].ET;
                Fbubl.sprite = Bubles[FEmo];
            }
            if (phrasalCollector.Length <= maxChars)
            {
                phrasalBit = phrasalCollector;
                phrasalCollector = string.Empty;
                PhrasesStack.RemoveAt(0);
            }
            else
            {
                // Walks back until the character just before the cut is a space or newline, so the
                // break character stays at the end of the chunk. For a 100-character phrase whose
                // last early space sits at index 74, maxChars stops at 75. That prints 75
                // characters, and the next call prints the remaining 25 and pops the phrase.
                while ((maxChars > 0) && (phrasalCollector[maxChars - 1] != ' ') && ((phrasalCollector[maxChars - 1] != '\n')))
                {
                    maxChars--;
                }
                if (maxChars == 0)
                    maxChars = CPS;//no space to break at: cut at the limit
                phrasalBit = phrasalCollector.Substring(0, maxChars);//copies
                phrasalCollector = phrasalCollector.Remove(0, maxChars);//cut off the copyed
                maxChars = CPS;//reset to def
            }
            isReadyToSel = false;
            // Only the foe's text takes the dialog colour.
            FT.color = CurrentDialog.MyColor;
            syllableNumber = phrasalBit.Length;
            if (phrasalTarget.Equals("foe"))
            {

                PT.gameObject.SetActive(false);
                FT.gameObject.SetActive(true);
                FT.text = phrasalBit;
            }
            else
            {
                FT.gameObject.SetActive(false);
                PT.gameObject.SetActive(true);
                PT.text = phrasalBit;
            }
        }
        return syllableNumber; //returns duration of print   
    }
    /// <summary>
    /// Treats the intro as the chosen option, so its phrases and actions take the same turn path as
    /// any other option.
    /// </summary>
    public void ShowIntro()
    {
        CurOption = CurrentDialog.Intro;
        IterateDialog();
    }
    /// <summary>
    /// Appends to PhrasesStack; IterateDialog clears the stack before calling this.
    /// </summary>
    public void CollectPhrases()
    {
        Debug.Log("Collecting phrases in active option");
        if (CurOption != null)
        {
            foreach (JPhrase jp in CurOption.Phrases)
            {
                PhrasesStack.Add(jp);
            }
        }
    }
    /// <summary>
    /// Starts a turn from CurOption by clearing messages and both stacks, then queueing the
    /// option's phrases and actions. It then clears CurOption and CurSel, so the next choice must
    /// be highlighted again. With no option highlighted, the turn is empty and Phrasal only
    /// rebuilds the same option list.
    /// </summary>
    public void IterateDialog()
    {
        Msgs.text = string.Empty;
        PhrasesStack.Clear();//forget prevoius phrases
        ActionStack.Clear();//forget prevoius actions
        Debug.Log("Iterating Dialog");
        if (CurOption != null)
        {
            CollectPhrases();
            foreach (JAction ja in CurOption.Actions)
            {
                ActionStack.Add(ja);
            }
            CurOption = null;
            CurSel = -1;
        }
    }
    /// <summary>
    /// Evaluates one condition. Case types not listed below evaluate to true, which makes an option
    /// with such a case unconditional.
    /// </summary>
    public bool CheckCase(JSubCase jsc)//for this case
    {
        bool a = false;
        Unit targ = null;
        string targetID = jsc.IDrecipient;
        switch (jsc.CType)
        {
            // True if any quest with that name is ACTIVE; QST_OK checks FINISHED and QST_NOK
            // checks FAILED. An unknown quest gives false.
            case CaseType.QST:
                foreach (QuestMemo qm in DS.Quests)
                {
                    if (qm.name.Equals(jsc.IDrecipient))
                    {
                        if (qm.status == QuestStatus.ACTIVE)
                        {
                            Debug.Log("Quest" + jsc.IDrecipient + "is active");
                            a = true;
                        }
                    }
                }
                break;
            case CaseType.QST_OK:
                foreach (QuestMemo qm in DS.Quests)
                {
                    if (qm.name.Equals(jsc.IDrecipient))
                    {
                        if (qm.status == QuestStatus.FINISHED)
                        {
                            Debug.Log("Quest" + jsc.IDrecipient + "is finished");
                            a = true;
                        }
                    }
                }
                break;
            case CaseType.QST_NOK:
                foreach (QuestMemo qm in DS.Quests)
                {
                    if (qm.name.Equals(jsc.IDrecipient))
                    {
                        if (qm.status == QuestStatus.FAILED)
                        {
                            Debug.Log("Quest" + jsc.IDrecipient + "is failed");
                            a = true;
                        }
                    }
                }
                break;
            case CaseType.MEM:
                // Unlike DoActions, "foe" and "player" are checked first, and the Units loop has
                // no break, so the last unit with a matching name wins. The case is true only if
                // the unit's memory maps IDcase to true.
                if (jsc.IDrecipient.Equals("foe"))
                {
                    targ = Foe;
                }
                else if (jsc.IDrecipient.Equals("player"))
                {
                    targ = Player;
                }
                else
                {
                    foreach (Unit u in Units)
                    {
                        if (u.Name.Equals(targetID))
                        {
                            targ = u;
                        }
                    }
                }
                if (targ != null)
                {
                    if (targ.OptionsMemory != null && targ.OptionsMemory.ContainsKey(jsc.IDcase) && targ.OptionsMemory[jsc.IDcase] == true)
                    {
                        Debug.Log(jsc.IDrecipient + " knows" + jsc.IDcase);
                        a = true;
                    }
                }
                break;
            case CaseType.LOK:
                if (jsc.IDrecipient.Equals("foe"))
                {
                    targ = Foe;
                }
                else if (jsc.IDrecipient.Equals("player"))
                {
                    targ = Player;
                }
                else
                {
                    foreach (Unit u in Units)
                    {
                        if (u.Name.Equals(targetID))
                        {
                            targ = u;
                        }
                    }
                }
                // The resolved unit only gates the check, and an unresolved recipient gives false.
                // The result is true if any non-null location named IDcase has its GameObject
                // active by its own activeSelf flag.
                if (targ != null)
                {
                    foreach (Location l in Locs)
                    {
                        if (l != null)
                        {
                            if (l.Name.Equals(jsc.IDcase) && (l.gameObject.activeSelf))
                            {
                                Debug.Log("\nLocation " + jsc.IDcase + "is known");
                                a = true;
                            }
                        }
                    }
                }
                break;
            case CaseType.CHECK:
                if (jsc.IDrecipient.Equals("foe"))
                {
                    targ = Foe;
                }
                else if (jsc.IDrecipient.Equals("player"))
                {
                    targ = Player;
                }
                else
                {
                    foreach (Unit u in Units)
                    {
                        if (u.Name.Equals(targetID))
                        {
                            targ = u;
                        }
                    }

                }
                if (targ != null)
                {
                    // Sums Qnty over all backpack entries named IDcase and compares the sum with
                    // >=. For example, stacks of 2 and 3 against a Qnty of 4 give 5 >= 4, which is
                    // true.
                    int iqnt = 0;
                    foreach (PocketItem pi in targ.BackPack)
                    {
                        if (pi.iName.Equals(jsc.IDcase))
                        {
                            iqnt += pi.Qnty;
                        }
                    }
                    if (iqnt >= jsc.Qnty)
                    {
                        Debug.Log(targ+" has more("+iqnt+") " + jsc.IDcase + " items then " + jsc.Qnty);
                        a = true;
                    }
                }
                break;
            case CaseType.BPRM:
                if (jsc.IDrecipient.Equals("foe"))
                {
                    targ = Foe;
                }
                else if (jsc.IDrecipient.Equals("player"))
                {
                    targ = Player;
                }
                else
                {
                    foreach (Unit u in Units)
                    {
                        if (u.Name.Equals(targetID))
                        {
                            targ = u;
                        }
                    }
                }
                if (targ != null)
                {
                    // IDcase is compared in lower case, and only "health" is handled, with a
                    // strict >. HP 10 against Qnty 10 is false, and any other parameter name gives
                    // false.
                    switch (jsc.IDcase.ToLower())
                    {
                        case "health":
                            if (targ.HP > jsc.Qnty)
                            {
                                Debug.Log(targ + " has more health at" + jsc.IDcase + " then " + jsc.Qnty);
                                a = true;
                            }
                            break;
                    }
                }
                break;
            default:
                a = true;
                break;
        }

        return a;
    }
    /// <summary>
    /// Folds the subcases left to right without precedence, starting from the option's main case,
    /// whose own SubCaseOperand is not used. For example, main true, then OR false gives true, then
    /// NOTAND true gives true &amp;&amp; !true = false. An unknown operand leaves the result
    /// unchanged.
    /// </summary>
    bool CheckCases(JOption jo)
    {
        bool a = CheckCase(jo.Case);
        foreach (JSubCase jsc in jo.Case.Subcases)
        {
            bool b = CheckCase(jsc);
            switch (jsc.SubCaseOperand)
            {
                case CaseSub.AND: a = a && b; break;
                case CaseSub.OR: a = a || b; break;
                case CaseSub.NOTAND: a = a && !b; break;
                case CaseSub.NOTOR: a = a || !b; break;
                default: break;
            }
        }
        if (a)
        {
            Debug.Log("case executed");
        }
        else
        {
            Debug.Log("case missed");
        }
        return a;
    }
    /// <summary>
    /// An option with isCaseOverEnabled needs only its conditions to pass; any other option also
    /// needs isEnabled. Options are appended in their declared order, and the Intro is not among
    /// them, so it is never offered.
    /// </summary>
    void CollectOptions()
    {

        Debug.Log("=======collecting options");
        foreach (JOption jo in CurrentDialog.Options)
        {
            bool b = CheckCases(jo);
            if (jo.isCaseOverEnabled)
            {
                if (b)
                {
                    Debug.Log("ID: " + jo.ID + " added");
                    ActiveOptions.Add(jo);
                }
            }
            else
            {
                if (jo.isEnabled && b)
                {
                    Debug.Log("ID: " + jo.ID + " added");
                    ActiveOptions.Add(jo);
                }

            }
        }
        Debug.Log("collected " + ActiveOptions.Count);
        Debug.Log("             collecting options====");
    }
    /// <summary>
    /// Loads Resources/MULTY/&lt;name&gt; into a new JDialog, then MULTY/&lt;name&gt;_res as
    /// translation records. A missing dialog asset leaves the default empty JDialog, and a missing
    /// translation asset returns with the texts unchanged. A text is replaced only when it parses
    /// as a number equal to a record's ID, and only if the language's enum value is an index within
    /// that record's Texts.
    /// </summary>
    public void LoadFromJson(string name,Langs LN = Langs.ENG) {
        TextAsset mydata = (TextAsset) Resources.Load ("MULTY/"+name, typeof(TextAsset));

        if (mydata == null) {
            Debug.Log ("Could not load text asset ");
        }
        CurrentDialog = new JDialog();
        if (mydata != null)
            JsonUtility.FromJsonOverwrite (mydata.ToString (),CurrentDialog);
        int lang = (int)LN;
        //вставляем перевод
        string localized_name = name+"_res";
        TextAsset localized_data = (TextAsset)Resources.Load("MULTY/" + localized_name, typeof(TextAsset));
        if (localized_data == null)
        {
            Debug.Log("Could not load text asset ");
            return;
        }
        OptionLanguageRecordFile languageidtable = new OptionLanguageRecordFile();
        JsonUtility.FromJsonOverwrite(localized_data.ToString(), languageidtable);
        if (CurrentDialog != null) {
            // Records form the outer loop, so every text is checked against every record.
            foreach (OptionLanguageRecord ORL in languageidtable.DialogMultiLang)
            {
                int tmpid = -1;
                int.TryParse(CurrentDialog.desc, out tmpid);
                if (tmpid != -1)
                {
                    if (tmpid == ORL.ID)
                    {
                        if (lang < ORL.Texts.Count)
                            CurrentDialog.desc = ORL.Texts[lang].Split('#')[1];
                    }
                }

                foreach (JPhrase phr in CurrentDialog.Intro.Phrases) {
                    int.TryParse(phr.Text, out tmpid);
                    if (tmpid != -1)
                    {
                        if (tmpid == ORL.ID)
                        {
                            if (lang < ORL.Texts.Count)
                                phr.Text = ORL.Texts[lang].Split('#')[1];
                        }
                    }
                }
                foreach (JOption opt in CurrentDialog.Options) {
                    int.TryParse(opt.selectionText, out tmpid);
                    if (tmpid != -1)
                    {
                        if (tmpid == ORL.ID)
                        {
                            if (lang < ORL.Texts.Count)
                                opt.selectionText = ORL.Texts[lang].Split('#')[1];
                        }
                    }
                    foreach (JPhrase phr in opt.Phrases) {
                        int.TryParse(phr.Text, out tmpid);
                        if (tmpid != -1)
                        {
                            if (tmpid == ORL.ID)
                            {
                                if (lang < ORL.Texts.Count)
                                    phr.Text = ORL.Texts[lang].Split('#')[1];
                            }
                        }
                    }
                }
            }
        }
    }
}
/// <summary>
/// Unity component that drives one JDialogManager. LoadDiag builds and wires the manager,
/// StartDialog plays the intro, and the Phrasal coroutine paces each turn. Keys read in Update and
/// the public MoveSel, SetSel, BigClick and Interrupt steer the conversation.
/// </summary>
public class JDialogClass : MonoBehaviour
{
    public JDialogManager JDM;
    public MapControl JMC;
    public Text TextOutBox;
    public Text FoeText;
    public Text PlayerText;
    public Text Inv;
    public Text Messages;
    public Image PBubl;
    public Image FBubl;
    public List<Sprite> Bubles;
    public List<Unit> Units;
    public List<PocketItem> ItemWorld;
    public Unit Foe;
    public Unit Player;
    public DataSaver DS;
    public bool isReady;
    public bool isEnded;
    /// <summary>
    /// Number of visible option rows, at most 6; deltaOptions is the index of the first visible
    /// row.
    /// </summary>
    public int maxOptionsOnList;
    public int deltaOptions;
    public bool isTalking;
    public bool isLoaded;
    /// <summary>
    /// Asks Phrasal to cut the current chunk's wait short; Phrasal clears it once used.
    /// </summary>
    public bool isInterrupt;
    /// <summary>
    /// True only from the end of Phrasal until the next confirm. It gates MoveSel, SetSel and the
    /// confirm branch of BigClick.
    /// </summary>
    private bool isWait4userInput;
    // Use this for initialization
    void Start()
    {
        isInterrupt = false;
        isEnded = false;
        isWait4userInput = false;
    }
    /// <summary>
    /// Builds a new manager on each call, so no turn state carries over between dialogs, then shows
    /// the dialog's desc. Options are not collected until the intro turn's DoActions runs.
    /// </summary>
    public void LoadDiag( string fname,  Unit F, Unit P,List<Unit> Us, List<PocketItem> Is,DataSaver ds, List<Location> locs)
    {
        isEnded = false;
        isWait4userInput = false;
        Units = Us;
        ItemWorld = Is;
        isReady = false;
        isTalking = false;
        Foe = F;
        Player = P;
        DS = ds;
        maxOptionsOnList = 6;
        deltaOptions = 0;

        JDM = new JDialogManager(ds);
        JDM.LoadFromJson(fname, ds.Lang);
        JDM.FT = FoeText;
        JDM.PT = PlayerText;
        JDM.Units = Units;
        JDM.ItemLib = ItemWorld;
        JDM.SetFoe(Foe);
        JDM.SetPlayer(Player);
        JDM.Msgs = Messages;
        JDM.Bubles = Bubles;
        JDM.Fbubl = FBubl;
        JDM.Pbubl = PBubl;
        JDM.Locs = locs;
        JDM.MCcontrol = JMC;
        isReady = true;
        TextOutBox.text = JDM.CurrentDialog.desc;
        Debug.Log("Dialog " + fname + " loaded");
    }
   
    /// <summary>
    /// Does nothing until LoadDiag has set isReady.
    /// </summary>
    public void StartDialog()
    {
        if (isReady)
        {
            JDM.ShowIntro();
            if (JDM.PhrasesStack.Count > 0)
            {
                isTalking = true;
            }
            else
            {
                isTalking = false;
            }
            StartCoroutine(Phrasal());
        }
    }
    /// <summary>
    /// Resets the option window to its top and plays the turn chosen by the current highlight;
    /// after the dialog has ended, it does nothing.
    /// </summary>
    void StepDialog()
    {
        if (!JDM.isEnded)
        {
            TextOutBox.text = "...";
            JDM.IterateDialog();
            deltaOptions = 0;
            if (JDM.PhrasesStack.Count > 0)
            {
                isTalking = true;
            }
            else
            {
                isTalking = false;
            }
            StartCoroutine(Phrasal());
        }
    }
    /// <summary>
    /// Lists up to 6 options starting at deltaOptions; for example, 9 options with deltaOptions 2
    /// show rows 2 to 7. The highlighted row gets a magenta arrow and white text, and the others
    /// are grey, using Unity rich-text tags. This relies on deltaOptions + maxOptionsOnList staying
    /// within Count, which MoveSel keeps.
    /// </summary>
    void UpdateTextes()
    {
        TextOutBox.text = string.Empty;
        if (!JDM.isEnded && JDM.isReadyToSel)
        {
            maxOptionsOnList = Mathf.Min(6, JDM.ActiveOptions.Count);
            for (int i = deltaOptions; i < maxOptionsOnList + deltaOptions; i++)//starts from first or with a few 
            {
                JOption em = JDM.ActiveOptions[i];
                TextOutBox.text += "\n  ";
                if (JDM.CurSel != -1)
                {
                    if (i == JDM.CurSel)
                    {
                        TextOutBox.text += "<color='magenta'><b>-></b></color>" + "<color='white'>";
                    }
                    else
                    {
                        TextOutBox.text += "<color='grey'>";
                    }
                }
                else
                {
                    TextOutBox.text += "<color='grey'>";
                }
                TextOutBox.text += em.selectionText + "</color>";
            }
        }
    }
    /// <summary>
    /// Scrolls the window so the highlight stays visible, using maxOptionsOnList from the last
    /// UpdateTextes. For example, with 9 options and CurSel 7, deltaOptions = 7 - 6 + 1 = 2;
    /// wrapping to 0 sets it back to 0.
    /// </summary>
    public void MoveSel(int i)
    {
        if (isWait4userInput && (JDM.CurrentDialog != null))
        {
            JDM.MoveSel(i);
            if (JDM.ActiveOptions.Count >= maxOptionsOnList)
            {//last or more options
                if (JDM.CurSel >= maxOptionsOnList)
                {
                    deltaOptions = JDM.CurSel - maxOptionsOnList + 1;
                }
                else
                {
                    deltaOptions = 0;       
                }
                deltaOptions = (deltaOptions < 0) ? 0 : deltaOptions; 
            }
            UpdateTextes();
        }
    }
    /// <summary>
    /// The wait flag is cleared before stepping, so repeated confirms are ignored until Phrasal
    /// finishes.
    /// </summary>
    public void SetSel()
    {
        if (isWait4userInput && (JDM.CurrentDialog != null))
        {
            isWait4userInput = false;
            StepDialog();
        }
    }
    public void Interrupt()
    {
        if (isTalking)
        {
            isInterrupt = true;
        }
    }
    /// <summary>
    /// Ignored while a shop is open. Otherwise it confirms when input is awaited and interrupts
    /// while text is playing.
    /// </summary>
    public void BigClick()
    {
        if (!JDM.isShop)
        {
            if (isWait4userInput == true && (JDM.CurrentDialog != null))
            {
                isWait4userInput = false;
                StepDialog();//run next
            }
            else
            if (isTalking)
            {
                isInterrupt = true;
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Down and Up move the highlight, Return confirms, and Space skips the current chunk.
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            MoveSel(1);
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            MoveSel(-1);
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SetSel();
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Interrupt();
            Debug.Log("interrupting");
        }
    }
    /// <summary>
    /// Shows chunks until ShowText returns 0, then runs the turn's actions and opens input. Chunk
    /// lengths from 5 to 10 keep their value, and any other length becomes 8. So most chunks count
    /// down 5 × 8 = 40 by 0.01 per WaitForSecondsRealtime(0.01f) step, which is 4000 steps of at
    /// least 0.01 real seconds each.
    /// </summary>
    public IEnumerator Phrasal()
    {
        int delay = 1;
        while (delay > 0)
        {
            delay = JDM.ShowText();
            if (delay == 0)
            {
                break;
            }
            isTalking = true;
            if (delay < 5 || delay > 10)//fix messeges too fast and slow
            {
                delay = 8;
            }
            float time = 5 * delay;//delay
            while (time > 0)
            {
                time -= 0.01f;
                // Drives time below zero so the wait ends after this pass, and clears the flag so
                // it affects only this chunk.
                if (isInterrupt)
                {
                    time = -1;
                    isInterrupt = false;
                    yield return null;
                }
                yield return new WaitForSecondsRealtime(0.01f);
            }
        }
        JDM.DoActions();
        Debug.Log("end");
        isTalking = false;
        isWait4userInput = true;
        FoeText.text = string.Empty;
        PlayerText.text = string.Empty;
        UpdateTextes();
        // Set after every turn, because the actions may have changed items or wounds.
        Player.isChangedStats = true;
        // On an ending batch, both units get ParentBack and isEnded is raised for this component's
        // owner.
        if (JDM.isEnded)
        {
            Foe.ParentBack();
            Player.ParentBack();
            isEnded = true;
        }
        yield return null;
    }

}
