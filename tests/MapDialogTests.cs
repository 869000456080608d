/*
 * Map and dialog tests: each starts a new game and plays through the Play helpers, travelling by
 * clicking locations, skipping talk with Space and picking options with the arrows and Return,
 * then checks the texts on screen. Two tests drive JDialogManager directly: CheckCase on
 * hand-built cases, and DoActions over a replaced option list or action stack, to pin down the
 * case types, subcase operators and action kinds used here. The rest cover phrase splitting,
 * language, goto travel, trade, inventory, mute buttons and the sliding sub-inventory.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapDialogTests : Play
{
    public MapDialogTests() { NewGame(); }

    [Fact]
    public void TravelMovesTheIconAndArrivalOpensTheLocationsDialogUntilItEnds()
    {
        Transform ico = GameObject.Find("Traveler").transform;
        Assert.True(Host.Mouse("Forest"));
        Wait(1);
        // The icon moves gradually: about a second in it is between 50 and 150 on x, and after
        // five seconds it has stopped near 200.
        Assert.InRange(ico.localPosition.x, 50, 150);
        Wait(4);
        Assert.InRange(ico.localPosition.x, 198, 203);
        Assert.Equal("Your money or your life!", Text("FoeSays"));
        Assert.Equal("bubble_ARG", JDC.FBubl.sprite.name);
        // While the dialog is open the map's location labels are not on screen.
        Assert.DoesNotContain("Village: Village", Host.Screen());

        Choose("Walk away.");
        SkipTalk();
        Wait(0.1f);
        Assert.Contains("Village: Village", Host.Screen());
        Assert.Contains("Quests: [ ]", Host.Screen());

        // a location whose dialog has no resource opens an empty one
        GameObject.Find("Village").GetComponent<Location>().DialogFile = "nowhere";
        Visit("Village");
        Assert.Empty(PlayerLoop.Errors);
        Assert.Equal("none", JDC.JDM.CurrentDialog.name);
    }

    [Fact]
    public void PhrasesComeInPiecesOfAtMost80CharactersAndSpaceSkipsEach()
    {
        Visit("Village");
        string first = Text("FoeSays");
        Key(KeyCode.Space);
        Wait(0.1f);
        string second = Text("FoeSays");
        // Both pieces fit in 80 characters and the second starts at a word, so the long greeting
        // was broken at a space.
        Assert.True(first.Length <= 80 && second.Length <= 80);
        Assert.StartsWith("Welcome, traveller!", first);
        Assert.Equal("at honest prices for honest folk.", second);
        Key(KeyCode.Space);
        Wait(0.1f);
        Assert.Equal("Good day.", Text("PlayerSays"));
        // Once the foe's phrases are done the player's line shows, and FoeSays is no longer found
        // because GameObject.Find skips inactive objects.
        Assert.Null(GameObject.Find("FoeSays"));
        Assert.Equal("bubble_NORMAL", JDC.PBubl.sprite.name);

        // a piece with no space to break at is cut at 80 characters
        JDC.JDM.CurrentDialog.Options[0].Phrases[0].Text = new string('a', 90);
        Choose("Let's trade.");
        // Ninety letters with no space give a piece of 80 and then one of 10.
        Assert.Equal(new string('a', 80), Text("FoeSays"));
        Key(KeyCode.Space);
        Wait(0.1f);
        Assert.Equal(new string('a', 10), Text("FoeSays"));
    }

    [Fact]
    public void QuestLogAndDialogsUseTheChosenLanguage()
    {
        Scenes.Start();
        Click("RU");
        NewGame();
        // Quest 0 stays untouched, 1 is finished and 2 failed, so the log shows [ ], [V] and [X];
        // the short wait lets the log redraw.
        DS.Quests[1].status = QuestStatus.FINISHED;
        DS.Quests[2].status = QuestStatus.FAILED;
        Wait(0.1f);
        Assert.Equal("[ ] Спроси торговца в деревне о работе\n[V] Избавься от разбойника в лесу\n[X] Открой запечатанную комнату башни\n", Text("Quests"));
        Visit("Village");
        Assert.StartsWith("Добро пожаловать", Text("FoeSays"));
    }

    /// <summary>
    /// Builds a subcase; the quantity defaults to 1 and the operator to OR.
    /// </summary>
    static JSubCase Case(CaseType t, string who, string id, int q = 1, CaseSub op = CaseSub.OR)
    {
        return new JSubCase { CType = t, IDrecipient = who, IDcase = id, Qnty = q, SubCaseOperand = op };
    }

    [Fact]
    public void OptionsShowOnlyWhenTheirCasesHold()
    {
        Visit("Tower");
        SkipTalk();
        JDialogManager JDM = JDC.JDM;
        Unit("player").OptionsMemory["job"] = true;
        DS.Quests[0].status = QuestStatus.ACTIVE;
        DS.Quests[1].status = QuestStatus.FINISHED;
        DS.Quests[2].status = QuestStatus.FAILED;

        // The player starts with 2 potions, so needing 2 holds and needing 3 fails.
        Assert.True(JDM.CheckCase(Case(CaseType.CHECK, "player", "potion", 2)));
        Assert.False(JDM.CheckCase(Case(CaseType.CHECK, "player", "potion", 3)));
        Assert.True(JDM.CheckCase(Case(CaseType.MEM, "player", "job")));
        Assert.False(JDM.CheckCase(Case(CaseType.MEM, "foe", "job")));
        Assert.True(JDM.CheckCase(Case(CaseType.BPRM, "player", "health", 3)));
        Assert.False(JDM.CheckCase(Case(CaseType.BPRM, "player", "health", 4)));
        // Forest is open at the start and Cave is not yet unlocked.
        Assert.True(JDM.CheckCase(Case(CaseType.LOK, "player", "Forest")));
        Assert.False(JDM.CheckCase(Case(CaseType.LOK, "player", "Cave")));
        // With quest 0 (merchant) active, 1 (bandit) finished and 2 (tower) failed, QST holds for
        // the active quest but not the finished one, QST_OK holds for the finished one and QST_NOK
        // for the failed one.
        Assert.True(JDM.CheckCase(Case(CaseType.QST, "merchant", "none")));
        Assert.False(JDM.CheckCase(Case(CaseType.QST, "bandit", "none")));
        Assert.True(JDM.CheckCase(Case(CaseType.QST_OK, "bandit", "none")));
        Assert.True(JDM.CheckCase(Case(CaseType.QST_NOK, "tower", "none")));
        Assert.True(JDM.CheckCase(Case(CaseType.NONE, "none", "none")));

        // main case, then a subcase joined by its operator
        JSubCase yes = Case(CaseType.CHECK, "player", "potion", 1), no = Case(CaseType.CHECK, "player", "potion", 9);
        // Each row is main case, operator, subcase, becoming options 1 to 7; yes needs 1 potion
        // and no needs 9. Option 1 (yes AND no) fails, 2 (no OR yes) holds, 3 (yes NOTAND yes)
        // fails, 4 (yes NOTAND no) holds, 5 (no NOTOR no) holds, 6 (no NOTOR yes) fails and 7 (yes
        // AND yes) holds, so NOTAND means main and not sub, and NOTOR means main or not sub.
        var table = new[] { (yes, CaseSub.AND, no), (no, CaseSub.OR, yes), (yes, CaseSub.NOTAND, yes), (yes, CaseSub.NOTAND, no),
                            (no, CaseSub.NOTOR, no), (no, CaseSub.NOTOR, yes), (yes, CaseSub.AND, yes) };
        JDM.CurrentDialog.Options = table.Select((row, i) =>
        {
            var o = new JOption { ID = i + 1 };
            o.Case = new JCaseAction { CType = row.Item1.CType, IDrecipient = "player", IDcase = "potion", Qnty = row.Item1.Qnty };
            JSubCase sub = row.Item3;
            o.Case.Subcases.Add(Case(sub.CType, sub.IDrecipient, sub.IDcase, sub.Qnty, row.Item2));
            return o;
        }).ToList();
        // The stack is emptied so the check below sees only the options' cases.
        JDM.ActionStack.Clear();
        JDM.DoActions();
        Assert.Equal(new[] { 2, 4, 5, 7 }, JDM.ActiveOptions.Select(o => o.ID));
    }

    static JAction Act(ActionType t, string rec, string donor = "none", bool isIt = false, int q = 0)
    {
        return new JAction { AType = t, IDrecipient = rec, IDdonor = donor, isIt = isIt, Qnty = q };
    }

    [Fact]
    public void EachActionHasItsEffect()
    {
        Visit("Tower");
        SkipTalk();
        JDialogManager JDM = JDC.JDM;
        Unit player = Unit("player");
        Assert.Equal("Cast", Unit("mage").GetComponent<Animator>().lastTrigger);

        JDM.ActionStack = new List<JAction>
        {
            Act(ActionType.GIVE, "player", "mail", true, 1), Act(ActionType.GIVE, "player", "potion", false, 1),
            Act(ActionType.OPTN, "3", isIt: true), Act(ActionType.GRUP, "2", isIt: true), Act(ActionType.CSR, "7", isIt: false),
            Act(ActionType.ULOK, "Cave", isIt: true), Act(ActionType.MEM, "foe", "pupil", true), Act(ActionType.QST, "tower", q: 3),
            Act(ActionType.SHP, "none"), Act(ActionType.WND, "player", "0", true, 2), Act(ActionType.WND, "player", "0", false, 1),
            Act(ActionType.ANM, "player", "isB"), Act(ActionType.EMO, "foe"), Act(ActionType.NONE, "none"),
        };
        JDM.DoActions();
        // GIVE with isIt true adds the mail; with isIt false it takes a potion, leaving 1 of the
        // 2.
        Assert.Equal(new[] { "potion#1", "shield#1", "mail#1" }, player.BackPack.Select(i => i.iName + "#" + i.Qnty));
        Assert.Contains("get mail", JDC.Messages.text);
        // OPTN 3 and GRUP 2 leave options 2 and 3 enabled; CSR 7 with isIt false turns off option
        // 7's case override and drops it from the active options.
        Assert.Equal(new[] { 2, 3 }, JDM.CurrentDialog.Options.Where(o => o.isEnabled).Select(o => o.ID));
        Assert.False(JDM.CurrentDialog.Options.Single(o => o.ID == 7).isCaseOverEnabled);
        Assert.DoesNotContain(JDM.ActiveOptions, o => o.ID == 7);
        Assert.Contains(JDM.ActiveOptions, o => o.ID == 2);
        Assert.True(DS.LocationSaver["Cave"]);
        Assert.True(Unit("mage").OptionsMemory["pupil"]);
        Assert.Equal(QuestStatus.FAILED, DS.Quests[2].status);
        Assert.True(JDM.isShop);
        Assert.Equal(3, player.HP);
        Assert.Equal("isB", player.GetComponent<Animator>().lastTrigger);

        JDM.ActionStack = new List<JAction> { Act(ActionType.END, "none") };
        JDM.DoActions();
        // END marks the dialog ended and also closes the shop that SHP opened.
        Assert.True(JDM.isEnded);
        Assert.False(JDM.isShop);
    }

    [Fact]
    public void AnUnlockedLocationOpensAndGotoTakesThePlayerToAnotherDialog()
    {
        Visit("Village");
        Choose("Any work for me?");
        Choose("Bye.");
        SkipTalk();
        Assert.True(DS.LocationSaver["Cave"]);
        Visit("Cave");
        Choose("Look around.");
        Choose("Search the heap of bones.");
        SkipTalk();
        Assert.Equal(1, Unit("player").GetCount("key"));
        Choose("Run to the village.");
        SkipTalk();
        Wait(5);
        // The goto option travels for about five seconds and lands in the village dialog, which
        // also becomes the last location.
        Assert.Equal("village", JDC.JDM.CurrentDialog.name);
        Assert.Equal("Village", DS.LastLoc);
    }

    [Fact]
    public void TradeSellsAndBuysAtCostTimesBonusWhenTheBuyerHasTheGold()
    {
        Visit("Village");
        Choose("Let's trade.");
        SkipTalk();
        Wait(0.6f);
        Unit player = Unit("player"), merchant = Unit("merchant");
        Click("Chain mail", "Chain mail");
        Assert.Equal("Rings of steel, one more hit to take.", Text("TradeDesc"));
        // The first mail purchase fails: the mail costs 12, as the later purchase shows, and the
        // player has only 10, so gold and stock stay.
        Assert.Equal(10, player.GetGold());
        Assert.Equal(1, merchant.GetCount("mail"));

        Click("Potion", "Potion");
        // Selling a potion earns 2: the player goes from 10 to 12, the merchant from 50 to 48 gold
        // and 3 to 4 potions; then buying the 12-gold mail leaves the player 0.
        Assert.Equal(12, player.GetGold());
        Assert.Equal(48, merchant.GetGold());
        Assert.Equal(4, merchant.GetCount("potion"));
        Click("Chain mail", "Chain mail");
        Assert.Equal(0, player.GetGold());
        Assert.Equal(1, player.GetCount("mail"));
        Assert.Equal("0 gold", Text("PlayerGold"));

        Click("Close shop");
        Wait(0.6f);
        Assert.False(Host.Click("Chain mail"));
    }

    [Fact]
    public void InventoryWearsAtMostThreeTakesOffAndDrops()
    {
        Unit player = Unit("player");
        player.AddItem(UM.IW.FindItem("mail"), 1);
        Key(KeyCode.I);
        Wait(0.6f);
        Assert.Equal("10 gold", Text("Gold"));
        // Shield then Wear wears the shield, clicking Chain mail twice wears it as the third slot,
        // and the two Potion clicks leave both potions in the pack.
        Click("Shield", "Wear", "Potion", "Potion", "Chain mail", "Chain mail");
        Assert.Equal(new[] { "sword", "shield", "mail" }, player.WearedSlots.Select(i => i.iName));
        Assert.Equal(2, player.GetCount("potion"));

        // A second click on a worn item takes it off and puts it back in the pack.
        Click("Sword", "Sword");
        Assert.Equal(new[] { "shield", "mail" }, player.WearedSlots.Select(i => i.iName));
        Assert.Equal(1, player.GetCount("sword"));
        Click("Potion", "Drop");
        Assert.Equal(1, player.GetCount("potion"));
        Key(KeyCode.I);
        Wait(0.6f);
        Assert.False(Host.Click("Drop"));
    }

    [Fact]
    public void SoundAndMusicButtonsMuteAndUnmuteTheirOwnChannel()
    {
        AudioManager AM = AudioManager.Instance;
        Assert.Equal("map_music", AM.MusicSource.clip.name);
        Click("Sound");
        Assert.True(AM.SoundSource.mute);
        Assert.False(AM.MusicSource.mute);
        Click("Music", "Sound");
        Assert.False(AM.SoundSource.mute);
        Assert.True(AM.MusicSource.mute);
        Click("Music");
        Assert.False(AM.MusicSource.mute);
    }

    [Fact]
    public void SubInventorySlidesUpAndDown()
    {
        Transform sub = GameObject.Find("SubInventory").transform;
        Click("Bag");
        Wait(1.1f);
        // The Bag button slides the panel between y -7 and -2; 1.1 s lets each slide finish.
        Assert.Equal(-2, sub.position.y, 3);
        Click("Bag");
        Wait(1.1f);
        Assert.Equal(-7, sub.position.y, 3);
    }
}
