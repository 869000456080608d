// The host's part of the game: what Unity's scenes hold (objects, scripts, field values, button wiring).
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds every scene in code: Register gives PlayerLoop each scene name with the method that
/// creates its objects, and the helpers at the bottom make the objects, labels, bars and buttons
/// those methods use.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Kept in one constant so that the registration below and any code that loads this scene use
    /// the same string.
    /// </summary>
    public const string LoseWaitScene = "LooseWait";

    public static void Register()
    {
        PlayerLoop.RegisterScene("menu", Menu);
        // The three map scenes share one builder, Map, so they get the same locations and screens.
        foreach (string map in new[] { "intro_demo", "intro_tutor", "JTestMap1" })
        {
            PlayerLoop.RegisterScene(map, Map);
        }
        PlayerLoop.RegisterScene(LoseWaitScene, LoseWait);
    }

    /// <summary>Starts the game from nothing, as the player does: the menu scene is loaded first.</summary>
    public static void Start()
    {
        PlayerLoop.Reset();
        // DOTween keeps its tweens in a static list, so tweens left over from an earlier game are
        // dropped here. KillAll's complete flag defaults to false, so they are not completed
        // first.
        DOTween.KillAll();
        Register();
        SceneManager.LoadScene("menu");
        PlayerLoop.Frame();
        PlayerLoop.Frame();
    }

    // ================================================================ menu

    public static void Menu()
    {
        Transform canvas = Canvas();
        // One StartClick takes every menu button, and SelectStart gets a code per button: 1 new
        // game, 2 continue, 3 to 5 the three slots, 6 back, 7 to 9 EN, RU and HIS, 666 tutorial.
        StartClick SC = Obj("StartClick", canvas).AddComponent<StartClick>();
        SC.Slots = Obj("Slots", canvas).transform;

        Button New = Btn("New", canvas, "START A NEW WONDERFUL ADVENTURE", () => SC.SelectStart(1));
        SC.NEW = New.GetComponentInChildren<Text>();
        SC.cont = Btn("Continue", canvas, "CONTINUE OLD SCARY STORY", () => SC.SelectStart(2));
        SC.OLD = SC.cont.GetComponentInChildren<Text>();
        Text[] S = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            // N is copied inside the loop because a for loop's variable is shared by all its
            // lambdas. Capturing i would make every slot send 3 + 3 = 6 once the loop ends, while
            // N gives Slot1 3, Slot2 4 and Slot3 5.
            int N = i + 3;
            Button slot = Btn("Slot" + (i + 1), SC.Slots, "Empty", () => SC.SelectStart(N));
            // Under the canvas's 0.02 scale, a local x of 400 is 8 world units. The slots stack
            // one local unit apart going down, and Back goes below them at -3.
            slot.transform.localPosition = new Vector3(400, -i);
            S[i] = slot.GetComponentInChildren<Text>();
        }
        SC.S1 = S[0];
        SC.S2 = S[1];
        SC.S3 = S[2];
        Btn("Back", SC.Slots, "Back", () => SC.SelectStart(6)).transform.localPosition = new Vector3(400, -3);
        Btn("EN", canvas, "EN", () => SC.SelectStart(7));
        Btn("RU", canvas, "RU", () => SC.SelectStart(8));
        Btn("HIS", canvas, "HIS", () => SC.SelectStart(9));
        Btn("Tutorial", canvas, "Tutorial", () => SC.SelectStart(666));

        // These objects sit at the root rather than under the canvas. DataSaver and AudioManager
        // each keep the first instance across scene loads and destroy any later copy when it
        // wakes, so returning to the menu leaves one of each.
        Obj("DataSaver", null).AddComponent<DataSaver>();

        GameObject audio = Obj("AudioManager", null);
        AudioManager AM = audio.AddComponent<AudioManager>();
        // The first source carries music and the second carries sounds, so each can be muted on
        // its own.
        AM.MusicSource = audio.AddComponent<AudioSource>();
        AM.SoundSource = audio.AddComponent<AudioSource>();
        AM.InvOpen = Clip("inv_open");
        AM.Roll = Clip("roll");
        AM.UseItem = Clip("use_item");

        GameObject um = Obj("UnitManager", null);
        Transform units = Obj("Units", um.transform).transform;
        // Arguments are name, CR, health, starting gold, shopping bonus, worn items and pocket
        // items. Pocket entries are written as name#number and worn ones as a bare name; the
        // units' own code reads these strings.
        AddUnit(units, "player", 1, 4, 10, 1f, new[] { "sword" }, new[] { "potion#2", "shield#1" });
        AddUnit(units, "merchant", 1, 4, 50, 1.5f, new string[0], new[] { "sword#1", "mail#1", "potion#3" });
        AddUnit(units, "bandit", 2, 3, 12, 1f, new[] { "sword" }, new[] { "potion#1" });
        AddUnit(units, "troll", 3, 4, 20, 1f, new[] { "mail" }, new string[0]);
        AddUnit(units, "mage", 4, 4, 30, 1f, new[] { "sword" }, new string[0]);
        um.AddComponent<UnitManager>();
    }

    /// <summary>
    /// Makes one unit under parent: an Animator and a Unit whose JU is a new JUnitSO holding the
    /// stats. The item arrays are copied into fresh lists.
    /// </summary>
    static void AddUnit(Transform parent, string name, int CR, int health, int gold, float bonus, string[] weared, string[] pocket)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<Animator>();
        JUnitSO JU = ScriptableObject.CreateInstance<JUnitSO>();
        JU.Name = name;
        JU.CR = CR;
        JU.Health = health;
        JU.StartGold = gold;
        JU.ShoppingBonus = bonus;
        JU.PreWearedItems = new List<string>(weared);
        JU.PrePocketItems = new List<string>(pocket);
        go.AddComponent<Unit>().JU = JU;
    }

    // ================================================================ map

    public static void Map()
    {
        Transform canvas = Canvas();

        // Map, its locations and the quest log
        MapControl MC = Obj("Map", canvas).AddComponent<MapControl>();
        // The name is read from the scene being loaded, so MapControl learns which of the three
        // maps it is on even though all three are built alike.
        MC.MapName = SceneManager.GetActiveScene().name;
        MC.TravelerIco = Obj("Traveler", MC.transform);
        MC.TravelerIco.transform.localPosition = new Vector3(0, -100);
        // Arguments are name, foe, dialog file, isImmortal, isOpened and local x, y. Cave is the
        // one location that starts closed, so its object starts inactive.
        AddLocation(MC, "Village", "merchant", "village", true, true, 0, 0);
        AddLocation(MC, "Forest", "bandit", "forest", false, true, 200, 100);
        AddLocation(MC, "Cave", "troll", "cave", false, false, -150, 200);
        AddLocation(MC, "Tower", "mage", "tower", true, true, 100, -200);
        QuestShow Qs = Obj("Quests", canvas, typeof(Text)).AddComponent<QuestShow>();

        // Battle: JBattle sits on a child of the JGlobal object; its object comes first so that it starts first, as in the Unity scene
        JBattle JB = Obj("Battle", null).AddComponent<JBattle>();
        GameObject global = Obj("Global", null);
        JB.transform.SetParent(global.transform);
        GameObject battleScr = Obj("BattleScreen", canvas);
        // BattleScreen at world y 15 lies more than a full 13.32-unit screen height above the
        // origin.
        battleScr.transform.position = new Vector3(0, 15);
        BuildBattle(JB, battleScr.transform);

        // Dialog: child 0 is the panel that DialogShow switches
        JDialogClass JDC = Obj("Dialog", canvas).AddComponent<JDialogClass>();
        Transform panel = Obj("DialogPanel", JDC.transform).transform;
        panel.gameObject.SetActive(false);
        JDC.JMC = MC;
        JDC.TextOutBox = Label("Options", panel, "");
        JDC.FoeText = Label("FoeSays", panel, "");
        JDC.PlayerText = Label("PlayerSays", panel, "");
        JDC.Inv = Label("DialogInv", panel, "");
        JDC.Messages = Label("Messages", panel, "");
        JDC.PBubl = Obj("PlayerBubble", panel).AddComponent<Image>();
        JDC.FBubl = Obj("FoeBubble", panel).AddComponent<Image>();
        // One bubble sprite is added per EmoType name, in the order Enum.GetNames returns them,
        // which is by value. A bubble's index therefore follows its emotion's place in the enum.
        foreach (string emo in Enum.GetNames(typeof(EmoType)))
        {
            JDC.Bubles.Add(new Sprite { name = "bubble_" + emo });
        }

        JGlobal JG = global.AddComponent<JGlobal>();
        JG.JDC = JDC;
        JG.JMC = MC;
        JG.Qs = Qs;
        JG.UI_Canvas = canvas;
        JG.BattleScr = battleScr;
        JG.BackMusic_map = Clip("map_music");
        JG.BackMusic_battle = Clip("battle_music");
        JG.BackLoc = Obj("BackLoc", canvas).AddComponent<Image>();
        JG.ForeLoc = Obj("ForeLoc", canvas).AddComponent<Image>();
        JG.SP = GameObject.Prefab("ScreenWipe", typeof(SliderGo)).GetComponent<SliderGo>();
        GameObject scrollButt = GameObject.Prefab("ScrollButt", typeof(RectTransform), typeof(Button));
        // The ScrollButt template gets a 200 by 30 size and an Item label child, so anything made
        // from it carries a label. JG.ScrollButt holds this template.
        scrollButt.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 30);
        Label("Item", scrollButt.transform, "");
        JG.ScrollButt = scrollButt;
        Transform UR = Obj("UnitsRoot", null).transform;
        Transform spots = Obj("Spots", UR).transform;
        Obj("FoeSpot", spots);
        Obj("PlayerSpot", spots);
        JG.UnitsRoot = UR;

        // Inventory, its sub-panel and the trade screen slide in and out
        JG.PlayerInv = Obj("Inventory", canvas);
        // These are world positions. The canvas is 400 / 50 = 8 units wide and 666 / 50 = 13.32
        // tall, so x -8 and x 8 put the inventory and trade panels a full screen width left and
        // right of the origin, and y -7 puts the sub-inventory just over half a screen height
        // below it.
        JG.PlayerInv.transform.position = new Vector3(-8, 0);
        Transform inv = JG.PlayerInv.transform;
        JG.ScrollContentPlayer = Obj("Backpack", inv, typeof(RectTransform));
        JG.Weared = Obj("Worn", inv);
        JG.GoldsPlayer = Label("Gold", inv, "");
        JG.PlayerInvDesc = Label("ItemDesc", inv, "");
        JG.HP = Obj("HPBar", inv).AddComponent<Image>();
        Btn("Wear", inv, "Wear", JG.WearPlayer);
        Btn("TakeOff", inv, "Take off", JG.UnWearPlayer);
        Btn("Drop", inv, "Drop", JG.DropPlayer);
        JG.PlayerSubInv = Obj("SubInventory", canvas);
        JG.PlayerSubInv.transform.position = new Vector3(0, -7);
        ShowSubInv sub = JG.PlayerSubInv.AddComponent<ShowSubInv>();
        Btn("Bag", JG.PlayerSubInv.transform, "Bag", sub.Swap);

        JG.TradeInv = Obj("Trade", canvas);
        JG.TradeInv.transform.position = new Vector3(8, 0);
        Transform trade = JG.TradeInv.transform;
        JG.ScrollContentTrade1 = Obj("PlayerGoods", trade, typeof(RectTransform));
        JG.ScrollContentTrade2 = Obj("FoeGoods", trade, typeof(RectTransform));
        JG.GoldsTrade1 = Label("PlayerGold", trade, "");
        JG.GoldsTrade2 = Label("FoeGold", trade, "");
        JG.TradeInvDesc = Label("TradeDesc", trade, "");
        Btn("CloseShop", trade, "Close shop", JG.CloseShop);

        // Always on screen: the map's own buttons and the dialog's controls
        Btn("InventoryButton", canvas, "Inventory", JG.flipInventory);
        Btn("Save", canvas, "Save", JG.Save);
        Btn("Sound", canvas, "Sound", () => JG.Sounds(true));
        Btn("Music", canvas, "Music", () => JG.Music(true));
        Btn("Up", panel, "Up", () => JG.DialogSelMove(-1));
        Btn("Down", panel, "Down", () => JG.DialogSelMove(1));
        Btn("Choose", panel, "Choose", JDC.SetSel);
        Btn("Talk", panel, "Talk", JDC.BigClick);
    }

    static void AddLocation(MapControl MC, string name, string foe, string dialog, bool isImmortal, bool isOpened, float x, float y)
    {
        // Each location is a Text showing its name, so it appears on the map as a label. Its blank
        // sprites take their names from it, for example Cave_back and Cave_fore.
        GameObject go = Obj(name, MC.transform, typeof(Text));
        go.GetComponent<Text>().text = name;
        go.transform.localPosition = new Vector3(x, y);
        Location L = go.AddComponent<Location>();
        L.Name = name;
        L.Foe = foe;
        L.DialogFile = dialog;
        L.isImmortal = isImmortal;
        L.isOpened = isOpened;
        L.Back = new Sprite { name = name + "_back" };
        L.ForeGround = new Sprite { name = name + "_fore" };
        // A closed location's object is switched off, so it stays hidden until something makes it
        // active again.
        go.SetActive(isOpened);
    }

    static void BuildBattle(JBattle JB, Transform scr)
    {
        JB.MaxTime = 6;
        JB.MaxPauseDefault = 3;
        JB.Msg = Label("BattleLog", scr, "");
        JB.PHPBar = HpBars("PlayerHP", scr);
        JB.FHPBar = HpBars("FoeHP", scr);
        GameObject aprt = Obj("APRT", scr);
        JB.Aprtbar = aprt.AddComponent<APRTBars>();
        JB.Aprtbar.FoeRage = Bar("FoeRageBar", aprt.transform);
        JB.Aprtbar.PlayerRage = Bar("PlayerRageBar", aprt.transform);
        JB.Aprtbar.FoeAP = Bar("FoeAPBar", aprt.transform);
        JB.Aprtbar.PlayerAP = Bar("PlayerAPBar", aprt.transform);
        JB.TimeBar = Bar("TimeBar", scr);
        JB.PauseBar = Bar("PauseBar", scr);
        JB.LastHitBar = Bar("LastHitBar", scr);
        JB.RageBar = Bar("RageBar", scr);
        JB.RageCountText = Label("RageTokens", scr, "");
        JB.Battle_anims = scr.gameObject.AddComponent<Animator>();

        Transform marks = Obj("TimeMarks", scr).transform;
        JB.PlayerActionMark = TimeMark("PlayerMark", marks);
        JB.FoeActionMark = TimeMark("FoeMark", marks);
        JB.SidePanel = Obj("SidePanel", scr);
        // SidePanel and LootScreen are also placed in world units. The side panel at y 19 sits
        // above the battle screen's 15, and the loot screen at x 19 sits to its right at the same
        // height.
        JB.SidePanel.transform.position = new Vector3(0, 19);
        JB.LootScreen = Obj("LootScreen", scr);
        JB.LootScreen.transform.position = new Vector3(19, 15);
        JB.ResText = Label("Loot", JB.LootScreen.transform, "");

        JB.WaistedPS = Obj("Waisted", scr).AddComponent<ParticleSystem>();
        JB.WaistedPSFoe = Obj("WaistedFoe", scr).AddComponent<ParticleSystem>();
        JB.BleedPS = Obj("Bleed", scr).AddComponent<ParticleSystem>();
        JB.SpellPS = Obj("Spell", scr).AddComponent<ParticleSystem>();
        JB.Aim = Clip("aim");
        JB.Wound = Clip("wound");
        JB.Hit = Clip("hit");
        JB.Use = Clip("use");

        JB.PlayerHits = HitMarks("PlayerHits", scr);
        JB.FoeHits = HitMarks("FoeHits", scr);

        string[] attacks = { "Attack up", "Attack mid", "Attack low", "Block" };
        JB.Buttons = new Animator[4];
        for (int i = 0; i < 4; i++)
        {
            int N = i;
            // The object name drops spaces, so Attack up becomes Attackup. N copies i, so the four
            // buttons send codes 0 to 3, while End turn sends 99 and Mash sends 5.
            Button B = Btn(attacks[i].Replace(" ", ""), scr, attacks[i], () => JB.JoyButtons(N));
            // Each attack button has an Anim child, and its Animator goes into JB.Buttons at the
            // same index as the button's code.
            JB.Buttons[i] = Obj("Anim", B.transform).AddComponent<Animator>();
        }
        Btn("EndTurn", scr, "End turn", () => JB.JoyButtons(99));
        Btn("Mash", scr, "Mash", () => JB.JoyButtons(5));
        Btn("Rage", scr, "Rage", JB.UseRage);
    }

    static MultyHpControl HpBars(string name, Transform parent)
    {
        MultyHpControl M = Obj(name, parent).AddComponent<MultyHpControl>();
        // Each side gets four bar images, named for example PlayerHPBar1 to PlayerHPBar4.
        M.HPBars = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            M.HPBars[i] = Bar(name + "Bar" + (i + 1), M.transform);
        }
        return M;
    }

    static Transform HitMarks(string name, Transform parent)
    {
        Transform T = Obj(name, parent).transform;
        // The order matters. HitShow shows child code - 1 for codes 1 to 3 and child code / 11 + 2
        // for 11, 22 and 33, so HitUp must be child 0 and GuardLow child 5. Each label reads like
        // Player HitUp and starts hidden.
        foreach (string mark in new[] { "HitUp", "HitMid", "HitLow", "GuardUp", "GuardMid", "GuardLow" })
        {
            Label(mark, T, name.Replace("Hits", "") + " " + mark).gameObject.SetActive(false);
        }
        T.gameObject.AddComponent<HitShow>();
        return T;
    }

    static GameObject TimeMark(string name, Transform parent)
    {
        // A time mark is an object with a TimeMarker and a Span child, and it starts hidden.
        GameObject M = Obj(name, parent);
        M.AddComponent<TimeMarker>();
        Obj("Span", M.transform);
        M.SetActive(false);
        return M;
    }

    // ================================================================ lose-wait

    public static void LoseWait()
    {
        LooseWait LW = Obj("LooseWait", null).AddComponent<LooseWait>();
        LW.TimeLeft = Label("TimeLeft", LW.transform, "");
        Btn("SpeedUp", LW.transform, "Speed up", () => LW.SpeedUp(60));
    }

    // ================================================================ helpers

    /// <summary>The UI canvas: its children are laid out in pixels of a 400 x 666 screen, 50 pixels a world unit.</summary>
    static Transform Canvas()
    {
        Transform canvas = Obj("Canvas", null).transform;
        canvas.localScale = new Vector3(0.02f, 0.02f, 1);
        return canvas;
    }

    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        // Component types are added as the object is made. A null parent leaves the object at the
        // scene root.
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent);
        return go;
    }

    static Text Label(string name, Transform parent, string text)
    {
        Text T = Obj(name, parent).AddComponent<Text>();
        T.text = text;
        return T;
    }

    static Image Bar(string name, Transform parent)
    {
        return Obj(name, parent).AddComponent<Image>();
    }

    static Button Btn(string name, Transform parent, string label, UnityAction click)
    {
        // The label is a child Text named name + Label. This is what GetComponentInChildren<Text>
        // finds when Menu picks up the New, Continue and slot labels.
        Button B = Obj(name, parent).AddComponent<Button>();
        Label(name + "Label", B.transform, label);
        B.onClick.AddListener(click);
        return B;
    }

    static AudioClip Clip(string name)
    {
        // Clips are blank assets with only a name, so every sound field is filled without loading
        // any audio.
        return new AudioClip { name = name };
    }
}
