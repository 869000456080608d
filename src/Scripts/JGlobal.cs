/*
 * Runs the game's top-level loop between map, dialog and fight, plus the inventory and trade
 * panels. Each frame Update checks the current GAME_STATE against flags set elsewhere: a
 * Destination from MapControl, shop, fight and end flags from the dialog, and isOver from JBattle.
 * When one is set, it switches state and starts a coroutine that shows or hides the panels, with a
 * one-second SliderGo pause between them. The inventory and trade lists are rebuilt from scratch
 * on each change, and their button callbacks route clicks back into the select, wear and sell
 * methods.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JGlobal : MonoBehaviour {

    public JDialogClass JDC;

    public MapControl JMC;
    public JBattle JBC;
    public Unit Player, Foe;
    public DataSaver DS;

    public RectTransform Selector;
    public RectTransform Selector_foe;
    public RectTransform Selector_diag;

    public GameObject ScrollContentPlayer;
    public GameObject ScrollContentTrade1;
    public GameObject ScrollContentTrade2;
    public GameObject ScrollButt;
    public GameObject Weared;
    /// <summary>
    /// Created in Start; the inventory lists are rebuilt from child Buttons instead of from this
    /// stack.
    /// </summary>
    private Stack<GameObject> InvButtons;

    public Transform UnitsRoot;

    /// <summary>
    /// isDialog, isFight, isTrading and isInvManagment gate which inputs and state changes Update
    /// accepts.
    /// </summary>
    private bool isReady, isMap, isDialog, isFight, isInvManagment, isInvSubmanagment;
    private bool isTrading;

    public Text GoldsPlayer, GoldsTrade1, GoldsTrade2;
    public GameObject PlayerInv;
    public GameObject PlayerSubInv;
    public GameObject BattleScr;
    public GameObject TradeInv;
    public Text TradeInvDesc;
    public Text PlayerInvDesc;

    public QuestShow Qs;

    public UnitManager UM;

    public Image BackLoc, ForeLoc, HP;

    /// <summary>
    /// Current state of the loop in Update; it starts at MAP and changes only inside Update's
    /// switch.
    /// </summary>
    private GAME_STATE gmNewSTATE;

    public Transform UI_Canvas;
    /// <summary>
    /// Prefab copied onto UI_Canvas as a timed pause before a dialog or fight panel appears.
    /// </summary>
    public SliderGo SP;

    public AudioClip BackMusic_map;
    public AudioClip BackMusic_battle;

    // Start is called before the first frame update

    void Awake() { }

    void Start()
    {

        gmNewSTATE = GAME_STATE.MAP;

        DOTween.Init();

        InvButtons = new Stack<GameObject>();
        isInvManagment = false;
        isMap = false;
        isTrading = false;
        isDialog = false;
        isReady = false;
        isFight = false;
        // Player is looked up by the name "player" only on this path, so when UM is set in the
        // inspector, Player must be set there too.
        if (UM == null) {
            MonoBehaviour.print("unit manager lost");
            UM = (UnitManager)FindObjectOfType(typeof(UnitManager));
            Player = UM.GetUnitByName("player");
            MonoBehaviour.print(UM);
        }

        // The battle component stays disabled until FightShow hands it both units and calls
        // InitBattle.
        JBC = GetComponentInChildren<JBattle>();
        JBC.enabled = false;


        if (DS == null) {
            DS = FindObjectsOfType<DataSaver>()[0];
        }

        Foe = null;

        // Saved open flags are applied first, then the traveler icon is placed on the saved
        // location with false so that no dialog opens on load.
        JMC.UpdateLocsFromDS(DS);
        JMC.GoToInstant(DS.LastLoc, false);
        MapShow(true);

        AudioManager.Instance.SetMusic(BackMusic_map);
    }

    //IventoryManagement


    public void flipInventory()
    {
        // The sound plays on every call, but the panel moves only outside trading and fighting.
        AudioManager.Instance.InvOpenSound();
        if (!isTrading && !isFight)
        {
            // Slides the panel to x 0 to open it or to x -8 to close it, each over half a second,
            // and redraws the list in both cases.
            if (!isInvManagment)
            {
                isInvManagment = true;
                PlayerInv.transform.DOMoveX(0f, 0.5f);
            }
            else {
                isInvManagment = false;
                PlayerInv.transform.DOMoveX(-8f, 0.5f);
            }
            UpdateInvText();
        }
    }

    /// <summary>
    /// The trade panel slides in to x 0 and out to x 8; the lists are rebuilt only when it opens.
    /// </summary>
    public void ShowTradingInv(bool isIt)
    {
        
        AudioManager.Instance.RollSound();
        if (isIt)
        {
            TradeInv.transform.DOMoveX(0f, 0.5f);
            UpdateTradeText();
        }
        else
        {
            TradeInv.transform.DOMoveX(8f, 0.5f);
        }
    }

    public void SellPlayerItem() {

        // Price is rounded up after the seller's bonus, e.g. a price of 7 with a bonus of 1.2
        // gives 8.4, charged as 9. Zero or unaffordable prices change nothing, but the lists are
        // still redrawn.
        int Price = (int)Mathf.Ceil(Player.GetPrice() * Player.JU.ShoppingBonus);

        if (Price>0 && Foe.GetGold() >= Price)
        {
            // The name is read before SellItem runs, so BuyItem gets the item that was selected
            // when the sale began.
            string ItemName = Player.GetItemSel();

            Player.SellItem(Price, 1, UM.IW);
            Foe.BuyItem(ItemName, UM.IW, 1, Price);
        }
        UpdateTradeText();
    }

    /// <summary>
    /// Mirror of SellPlayerItem with the foe as seller, using the foe's bonus for the price.
    /// </summary>
    public void SellFoeItem()
    {
        int Price = (int)Mathf.Ceil(Foe.GetPrice() * Foe.JU.ShoppingBonus);

        if (Price>0 && Player.GetGold() >= Price)
        {
            string ItemName = Foe.GetItemSel();

            Foe.SellItem(Price, 1, UM.IW);
            Player.BuyItem(ItemName, UM.IW, 1, Price);
        }
        UpdateTradeText();
    }

    /// <summary>
    /// General form of the two sell methods for any seller and buyer pair.
    /// </summary>
    public void TransferItem(Unit Seller, Unit Buyer)
    {
        int Price = (int)Mathf.Ceil(Seller.GetPrice() * Seller.JU.ShoppingBonus);

        if (Price>0 && Buyer.GetGold() >= Price)
        {
            string ItemName = Seller.GetItemSel();

            Seller.SellItem(Price, 1, UM.IW);
            Buyer.BuyItem(ItemName, UM.IW, 1, Price);
        }
        UpdateTradeText();
    }

    public void CloseShop() {
        AudioManager.Instance.RollSound();
        if (isTrading)
        {
            // The dialog's shop flag is cleared too; otherwise the DIALOG branch of Update would
            // reopen the trade panel on the next frame.
            JDC.JDM.isShop = false;
            isTrading = false;
            ShowTradingInv(isTrading);
        }
    }

    private IEnumerator StartDialog()
    {
        
        // Sets the scene from the chosen location, loads its dialog file against the foe and
        // player, and puts both units under UnitsRoot. It then waits for the pause slider to
        // finish and starts the dialog.
        UnitsRoot.gameObject.SetActive(true);

        print("===========Start Dialog=========");
        MapShow(false);
        FightShow(false);
        BackLoc.sprite = JMC.Destination.Back;
        ForeLoc.sprite = JMC.Destination.ForeGround;
        // The foe is fetched again by SelectedFoe on every dialog start, including the restart
        // after a fight.
        Foe = UM.GetUnitByName(JMC.SelectedFoe);
        JDC.LoadDiag(JMC.Destination.DialogFile, Foe, Player, UM.Units, UM.IW.Items, DS, JMC.Locs);
        Foe.transform.parent = UnitsRoot;
        Player.transform.parent = UnitsRoot;

        GameObject Spl = Instantiate(SP.gameObject, UI_Canvas);
        Spl.GetComponent<SliderGo>().StartPause(1.0f, true);
        
        // Waits on the static SliderGo.Instance rather than on the copy just spawned.
        while (SliderGo.Instance.isAlive()) {
            yield return null;
        }

        Sequence mySequence = DOTween.Sequence();

        // The sequence callbacks make the dialog panel appear before JDC.StartDialog begins the
        // conversation.
        mySequence.OnStart(() => { DialogShow(true); });
        mySequence.OnComplete(() => { JDC.StartDialog(); });
        mySequence.PlayForward();

        yield return null;
    }

    private IEnumerator StartBrawl()
    {

        AudioManager.Instance.SetMusic(BackMusic_battle);

        UnitsRoot.gameObject.SetActive(true);

        print("===========Start BRAWL=========");
        // Keeps the foe already chosen for the dialog; a lookup is done only when none is set.
        if (Foe == null)
            Foe = UM.GetUnitByName(JMC.SelectedFoe);

        // Foe and player go into the first and second child of UnitsRoot's first child, the two
        // battle positions.
        Foe.transform.parent = UnitsRoot.GetChild(0).GetChild(0);
        Player.transform.parent = UnitsRoot.GetChild(0).GetChild(1);

        DialogShow(false);
        MapShow(false);

        GameObject Spl = Instantiate(SP.gameObject, UI_Canvas);
        Spl.GetComponent<SliderGo>().StartPause(1.0f, true);

        while (SliderGo.Instance.isAlive()) {
            yield return null;
        }


        FightShow(true);
        isFight = true;

        yield return null;
    }

    // Update is called once per frame
    void Update()
    {

        switch (gmNewSTATE) {
            case GAME_STATE.MAP:
                // The quest list is rebuilt on every map frame.
                Qs.UpdateQuestStatus(DS.Quests);
                // MapControl sets Destination when travel ends. The state changes and isDialog is
                // set before the coroutine starts, so later frames cannot start a second dialog.
                if (JMC.Destination!=null && !isDialog && !isFight) {
                    gmNewSTATE = GAME_STATE.DIALOG;
                    DS.LastLoc = JMC.LastLoc;

                    isDialog = true;
                    StartCoroutine(StartDialog());
                }
                break;
            case GAME_STATE.DIALOG:

                // The dialog raises isShop; isTrading makes the trade panel open only once per
                // shop.
                if (JDC.JDM.isShop && !isTrading)
                {
                    isTrading = true;
                    ShowTradingInv(isTrading);
                }
                // Ending a dialog also clears JMC.Destination; without that, the MAP branch would
                // start the same dialog again on the next frame.
                if (JDC.isEnded)
                {
                    isDialog = false;
                    Foe = null;
                    gmNewSTATE = GAME_STATE.MAP;

                    JDC.JDM.isEnded = false;
                    JDC.JDM.CurrentDialog = null;
                    JMC.Destination = null;

                    DialogShow(false);
                    MapShow(true);
                    UnitsRoot.gameObject.SetActive(false);
                }

                // The fight flag is cleared at once, so StartBrawl runs once per request.
                if (JDC.JDM.isFight) {
                    JDC.JDM.isFight = false;
                    gmNewSTATE = GAME_STATE.FIGHT;
                    StartCoroutine(StartBrawl());
                }
                break;
            case GAME_STATE.FIGHT:
                if (JBC.isOver) {
                    AudioManager.Instance.MusicBack();
                    isFight = false;
                    FightShow(false);
                    JBC.enabled = false;
                    JBC.isOver = false;
                    
                    // Three outcomes: a dead foe at a non-immortal location closes that location,
                    // saves open states and ends the dialog; a dead player ends it without
                    // changes; anything else restarts the dialog. An immortal foe at 0 HP falls
                    // through to the player check.
                    if (Foe.HP <= 0 && !JMC.Destination.isImmortal)
                    {
                        JMC.Destination.Activate(false);
                        
                        JMC.UpdateLocsToDS(DS);
                        JDC.isEnded = true;
                        gmNewSTATE = GAME_STATE.DIALOG;
                    }
                    else 
                        if (Player.HP <= 0) {
                        JDC.isEnded = true;
                        gmNewSTATE = GAME_STATE.DIALOG;

                    }
                    else {

                        // An immortal foe is healed to its template Health before talking again.
                        if (JMC.Destination.isImmortal) {
                            Foe.HP = Foe.JU.Health;
                        }
                        gmNewSTATE = GAME_STATE.DIALOG;
                        isDialog = true;
                        StartCoroutine(StartDialog());
                    }
                }
                break;
        }

            if (Input.GetKeyDown(KeyCode.I)) {

            if (!isTrading && !isFight) {
                flipInventory();
            }
            
        }

            // With the inventory closed, Escape saves units and data to the same two names as Save
            // and quits; with it open, Escape only closes it.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
            if (!isInvManagment)
            {
                UM.SaveToJson("save_units");
                DS.SaveToJson("save_data");
                Application.Quit();
            }
            else {
                flipInventory();
            }
            
        }

        // The stats flag is cleared before the redraw, so each change triggers exactly one
        // rebuild.
        if (Player.isChangedStats) {
            Player.isChangedStats = false;
            UpdateInvText();
        }

    }

    public void Sounds(bool inp) {
        bool isSound;
        bool isMusic;
        // Reads the current flags from AudioManager and passes the sound flag back to SetSound.
        AudioManager.Instance.GetMute(out isSound, out isMusic);
        AudioManager.Instance.SetSound(isSound);
    }

    public void Music(bool inp) {
        bool isSound;
        bool isMusic;
        AudioManager.Instance.GetMute(out isSound, out isMusic);
        AudioManager.Instance.SetMusic(isMusic);
    }

    /// <summary>
    /// Writes the same save names that the Escape path uses.
    /// </summary>
    public void Save() {
        UM.SaveToJson("save_units");
        DS.SaveToJson("save_data");
    }




    public void UnWearPlayer()
    {
        // Selection is cleared after taking off so the rebuilt list shows no highlight.
        Player.TakeOff();
        Player.Selected = null;
        UpdateInvText();
    }

    public void DropPlayer() {
        // Drops a quantity of one from the player's selection.
        Player.DropItem(1);
        UpdateInvText();
    }

    public void WearPlayer()
    {
        Player.Wear();
        Player.Selected = null;
        UpdateInvText();
    }

    public void DialogSelMove(int i)
    {
        if (isDialog)
        {
            JDC.MoveSel(i);
        }
    }

    /// <summary>
    /// Clears and rebuilds both worn-slot and backpack buttons from the player's current data.
    /// </summary>
    private void UpdateInvText() {

        // The bar treats 4 HP as full, e.g. 3 HP fills 0.75.
        HP.fillAmount = (float)Player.HP / 4;

        // Listeners are removed before each old button is destroyed, so a click cannot reach a
        // stale item.
        Button[] ButtsP = ScrollContentPlayer.GetComponentsInChildren<Button>();
        foreach ( Button B in ButtsP)
        {
            B.onClick.RemoveAllListeners();
            Destroy(B.gameObject);
        }
        Button[] ButtsW = Weared.GetComponentsInChildren<Button>();
        foreach (Button B in ButtsW)
        {
            B.onClick.RemoveAllListeners();
            Destroy(B.gameObject);
        }

        GoldsPlayer.text = Player.Coins.Qnty + Player.Coins.Desc;

        //Weared Slots Inventory Fill
        foreach (var pw in Player.WearedSlots)
        {
            // Worn items get one button each; the selected one is wrapped in asterisks and
            // followed by its Charms.
            string newtext = pw.ShortName;
            GameObject newObj = Instantiate(ScrollButt);
            newObj.transform.SetParent(Weared.transform);
            newObj.transform.localScale = new Vector3(1, 1, 1);
            newObj.GetComponent<Button>().onClick.AddListener(() => OnItemSelectOnDoll(pw)); 
            Text txt = newObj.GetComponentInChildren<Text>();
            if (txt != null)
            {
                if (pw == Player.Selected)
                {
                    newtext = "*" + newtext + "*" + pw.Charms;
                }
                txt.text = newtext;
            }
        }

        //Inverntory
        for (int i = 0; i < Player.BackPack.Count; i++) {
            // pi is declared inside the loop body, so each button's lambda keeps its own item
            // instead of the shared index i.
            PocketItem pi = Player.BackPack[i];
            string newtext = pi.ShortName+"     x"+pi.Qnty;
            GameObject newObj = Instantiate(ScrollButt);
            newObj.transform.SetParent(ScrollContentPlayer.transform);
            newObj.transform.localScale = new Vector3(1, 1, 1);
            newObj.GetComponent<Button>().onClick.AddListener(()=> OnItemSelectInInv(pi));
            Text txt = newObj.GetComponentInChildren<Text>();
            if (txt!=null) {
                // The selected item is matched by reference and marked with asterisks.
                if (pi == Player.Selected) {
                    newtext = "*"+newtext+"*";
                }
                txt.text = newtext;
            }
        }

        Vector2 offset = ScrollContentPlayer.GetComponent<RectTransform>().offsetMin;
        // The content's bottom offset is set to minus button height times item count, e.g. 5 items
        // of height 30 give -150, so the scroll area fits the list.
        offset = new Vector2(offset.x, -ScrollButt.GetComponent<RectTransform>().sizeDelta.y * Player.BackPack.Count);
        ScrollContentPlayer.GetComponent<RectTransform>().offsetMin = offset;
    }

    /// <summary>
    /// Does nothing unless the trade panel is open; it rebuilds both sides' gold labels and item
    /// lists.
    /// </summary>
    private void UpdateTradeText() {
        if (isTrading)
        {
            GoldsTrade1.text = Player.Coins.Qnty + Player.Coins.Desc;
            GoldsTrade2.text = Foe.Coins.Qnty + Foe.Coins.Desc;

            Button[] ButtsT1 = ScrollContentTrade1.GetComponentsInChildren<Button>();
            foreach (Button B in ButtsT1)
            {
                B.onClick.RemoveAllListeners();
                Destroy(B.gameObject);
            }

            Button[] ButtsT2 = ScrollContentTrade2.GetComponentsInChildren<Button>();
            foreach (Button B in ButtsT2)
            {
                B.onClick.RemoveAllListeners();
                Destroy(B.gameObject);
            }

            for (int i = 0; i < Player.BackPack.Count; i++)
            {
                PocketItem pi = Player.BackPack[i];
                // The label shows Cost times the player's bonus unrounded, e.g. 7 and 1.2 shows
                // 8.4, while the sale itself rounds up.
                string newtext = pi.ShortName + "     x" + pi.Qnty +" ["+ pi.Cost * Player.JU.ShoppingBonus+"]"+Player.Coins.Desc;
                GameObject newObj = Instantiate(ScrollButt);
                newObj.transform.SetParent(ScrollContentTrade1.transform);
                newObj.transform.localScale = new Vector3(1, 1, 1);
                // The player's items go in the first list with isPlayer true, so a second click
                // sells them to the foe.
                newObj.GetComponent<Button>().onClick.AddListener(()=>OnItemTransfer(Player,pi, true)); 
                Text txt = newObj.GetComponentInChildren<Text>();
                if (txt != null) {
                    if (pi == Player.Selected) {
                        newtext = "*" + newtext + "*";
                    }
                    txt.text = newtext;
                }
            }
            Vector2 offset = ScrollContentTrade1.GetComponent<RectTransform>().offsetMin;
            offset = new Vector2(offset.x, -ScrollButt.GetComponent<RectTransform>().sizeDelta.y * Player.BackPack.Count);
            ScrollContentTrade1.GetComponent<RectTransform>().offsetMin = offset;

            for (int i = 0; i < Foe.BackPack.Count; i++)
            {
                PocketItem pi = Foe.BackPack[i];
                string newtext = pi.ShortName + "     x" + pi.Qnty + " [" + pi.Cost * Foe.JU.ShoppingBonus + "]" + Foe.Coins.Desc;
                GameObject newObj = Instantiate(ScrollButt);
                newObj.transform.SetParent(ScrollContentTrade2.transform);
                newObj.transform.localScale = new Vector3(1, 1, 1);
                // The foe's items use the second list with isPlayer false.
                newObj.GetComponent<Button>().onClick.AddListener(()=> OnItemTransfer(Foe, pi, false)); 
                Text txt = newObj.GetComponentInChildren<Text>();
                if (txt != null)
                {
                    if (pi == Foe.Selected)
                    {
                        newtext = "*" + newtext + "*";
                    }
                    txt.text = newtext;
                }
            }
            offset = ScrollContentTrade2.GetComponent<RectTransform>().offsetMin;
            offset = new Vector2(offset.x, -ScrollButt.GetComponent<RectTransform>().sizeDelta.y * Foe.BackPack.Count);
            ScrollContentTrade2.GetComponent<RectTransform>().offsetMin = offset;
        }
    }

    /// <summary>
    /// A first click selects the item and shows its description, clearing both units' selection so
    /// only one item is highlighted across the two lists. A second click on the same item sells it.
    /// </summary>
    private void OnItemTransfer(Unit Seller, PocketItem ii, bool isPlayer) {
        
        AudioManager.Instance.UseItemSound();
        if (ii == Seller.Selected)
        {
            if (isPlayer)
            {
                SellPlayerItem();
            }
            else
            {
                SellFoeItem();
            }
        }
        else
        {
            TradeInvDesc.text = ii.Desc;
            Foe.Selected = null;
            Player.Selected = null;
            Seller.Selected = ii;
        }
        UpdateTradeText();
    }

    /// <summary>
    /// A first click on a worn item selects it; a second click takes it off.
    /// </summary>
    private void OnItemSelectOnDoll(PocketItem ii) {
        AudioManager.Instance.UseItemSound();
        if (ii == Player.Selected)
        {

            Player.TakeOff();
        }
        else
        {
            PlayerInvDesc.text = ii.Desc;
            Player.Selected = ii;
        }
        UpdateInvText();
    }

    /// <summary>
    /// A first click on a backpack item selects it; a second click wears it.
    /// </summary>
    private void OnItemSelectInInv(PocketItem ii) {
        AudioManager.Instance.UseItemSound();
        if (ii == Player.Selected)
        {

            Player.Wear();
        }
        else
        {
            PlayerInvDesc.text = ii.Desc;
            Player.Selected = ii;
        }
        UpdateInvText();
    }

    public void FightShow(bool isH)
    {
        if (isH)
        {
            // The units must be handed over before InitBattle, and the component is enabled only
            // after that.
            JBC.Foe = Foe;
            JBC.Player = Player;
            JBC.InitBattle();
            JBC.enabled = true;
            // The battle screen slides to y -0.35 to show and to y 15 to hide.
            BattleScr.transform.DOMoveY(-0.35f, 0.5f);
        }
        else
        {
            BattleScr.transform.DOMoveY(15f, 0.5f);
        }
    }
    
    public void DialogShow(bool isH) {
        // Only the dialog object's first child is toggled; JDC itself stays active.
        JDC.transform.GetChild(0).gameObject.SetActive(isH);
    }

    public void MapShow(bool isH) {
        // Hiding the map deactivates MapControl, which also stops its travel updates.
        JMC.gameObject.SetActive(isH);
        Qs.gameObject.SetActive(isH);
    }

}
