/*
 * Menu and save tests: each starts at the menu with its own temporary data folder, and most then
 * begin a new game in slot 1. They check slot numbers and scenes, English and Russian labels and
 * item names, JSON save files under saves/<slot> in that folder, when Continue and used slots are
 * offered, the order of Escape's effects, and the resting scene that heals the player and returns
 * to the map.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : Play
{
    [Fact]
    public void NewGameInASlotArrivesOnTheMapWithItsLocationsAndQuestLog()
    {
        NewGame();
        Assert.Equal("intro_demo", Scene);
        Assert.Equal(1, DS.SaveSlot);
        string screen = Host.Screen();
        Assert.Contains("Village: Village", screen);
        Assert.Contains("Forest: Forest", screen);
        Assert.DoesNotContain("Cave", screen);
        Assert.Contains("Quests: [ ] Ask the merchant in the village for work", screen);
        Assert.Empty(PlayerLoop.Errors);
        // A bad number for wait prints a note but still returns true, so the terminal loop keeps
        // reading.
        Assert.True(Host.Command("wait x"));
    }

    [Fact]
    public void TheRosterLocalizesPerLanguageAndUnitsHoldTheirItemsWornItemsAndGold()
    {
        Unit player = Unit("player");
        Assert.Equal("Sword", UM.IW.FindItem("sword").ShortName);
        Assert.Equal(new[] { "potion#2", "shield#1" }, player.BackPack.Select(i => i.iName + "#" + i.Qnty));
        Assert.Equal("sword", player.WearedSlots.Single().iName);
        Assert.Equal(10, player.GetGold());

        Click("RU");
        Assert.Equal("НОВОЕ ПРЕКРАСНОЕ ПУТЕШЕСТВИЕ", Text("NewLabel"));
        // Picking RU renames the loaded items and the player's backpack items at once, without
        // restarting.
        Assert.Equal("Меч", UM.IW.FindItem("sword").ShortName);
        Assert.Equal("Зелье", Unit("player").BackPack[0].ShortName);
        Assert.Equal(Langs.RUS, DS.Lang);
    }

    [Fact]
    public void DataSavedToASlotLoadsBackWithMapLastLocationQuestsAndLocations()
    {
        NewGame();
        DS.LastLoc = "Forest";
        DS.Quests[0].status = QuestStatus.FINISHED;
        DS.SaveLoc("Cave", true);
        // Values are saved, then changed in memory, so the asserts below prove LoadFromJson
        // restored them.
        DS.SaveToJson("save_data");

        DS.LastLoc = "none";
        DS.Map = "menu";
        DS.Quests[0].status = QuestStatus.ACTIVE;
        DS.SaveLoc("Cave", false);
        DS.LoadFromJson("save_data");

        Assert.Equal("Forest", DS.LastLoc);
        Assert.Equal("intro_demo", DS.Map);
        Assert.Equal(QuestStatus.FINISHED, DS.Quests[0].status);
        Assert.True(DS.LocationSaver["Cave"]);
        Assert.True(File.Exists(Path.Combine(DataPath, "saves", "1", "save_data.json")));
    }

    [Fact]
    public void TutorialOpensIntroTutorInSlot3()
    {
        Click("Tutorial");
        Wait(0.5f);
        Assert.Equal("intro_tutor", Scene);
        Assert.Equal(3, DS.SaveSlot);
        Assert.Equal(3, UM.SaveSlot);
        Assert.Equal(3, DS.Quests.Count);
    }

    [Fact]
    public void MenuShowsContinueAndUsedSlotsOnlyWhenASaveExists()
    {
        // Slot 3's folder exists from the start, yet Continue is not offered, and an empty name
        // clicks nothing.
        Assert.True(Directory.Exists(Path.Combine(DataPath, "saves", "3")));
        Assert.False(Host.Click("Continue"));
        Assert.False(Host.Click(""));

        Click("New");
        Wait(0.5f);
        Click("Slot2");
        Wait(0.5f);
        Click("Save");
        // Scenes.Start returns to the menu, which now offers Continue; slot 2's entry is listed
        // and Slot1 is not.
        Scenes.Start();
        Assert.True(Host.Click("Continue"));
        Wait(0.5f);
        Assert.NotEqual("Empty", Text("Slot2Label"));
        Assert.Null(GameObject.Find("Slot1"));
        Click("Back");
        Wait(0.5f);
        Assert.False(Host.Click("Slot2"));
    }

    [Fact]
    public void SaveThenContinueBringsBackUnitsDataAndTheMap()
    {
        NewGame();
        Visit("Village");
        Choose("Any work for me?");
        SkipTalk();
        Unit("player").HP = 3;
        Click("Save");
        Scenes.Start();

        Click("Continue");
        Wait(0.5f);
        Click("Slot1");
        Wait(0.5f);
        Assert.Equal("intro_demo", Scene);
        Unit player = Unit("player");
        // Asking for work added a potion (2 to 3), set the player's job memory, finished quest 0
        // and activated quest 1, and all of it comes back after Continue.
        Assert.Equal(new[] { "potion#3", "shield#1" }, player.BackPack.Select(i => i.iName + "#" + i.Qnty));
        Assert.Equal("sword", player.WearedSlots.Single().iName);
        Assert.Equal(10, player.GetGold());
        Assert.Equal(3, player.HP);
        Assert.True(player.OptionsMemory["job"]);
        Assert.Equal(new[] { QuestStatus.FINISHED, QuestStatus.ACTIVE, QuestStatus.SLEEP }, DS.Quests.Select(q => q.status));
        Assert.Equal("Village", DS.LastLoc);
        Assert.Contains("Cave: Cave", Host.Screen());
        Assert.Contains("[V] Ask the merchant", Host.Screen());

        Visit("Village");
        Assert.StartsWith("Welcome", Text("FoeSays"));
        Assert.Equal(0, JDC.JMC.TravelerIco.transform.localPosition.x);
        // MapControl's isTraveling is private, so reflection reads it.
        Assert.False((bool)typeof(MapControl).GetField("isTraveling", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(JDC.JMC));
    }

    [Fact]
    public void EscapeClosesTheInventoryFirstThenSavesBothFilesAndQuits()
    {
        NewGame();
        Key(KeyCode.I);
        Key(KeyCode.Escape);
        Assert.False(PlayerLoop.Quitting);
        // The first Escape only closes the inventory; the second saves both files for slot 1 and
        // starts quitting.
        Assert.False(File.Exists(Path.Combine(DataPath, "saves", "1", "save_units.json")));

        Key(KeyCode.Escape);
        Assert.True(PlayerLoop.Quitting);
        Assert.True(File.Exists(Path.Combine(DataPath, "saves", "1", "save_units.json")));
        Assert.True(File.Exists(Path.Combine(DataPath, "saves", "1", "save_data.json")));
    }

    [Fact]
    public void RestingWaitsOutTheLoseWaitSceneThenHealsAndLoadsTheLastScene()
    {
        NewGame();
        Unit("player").HP = 1;
        Unit("troll").HP = 4;
        Visit("Village");
        Choose("I need a rest.");
        SkipTalk();
        Wait(0.1f);
        Assert.Equal(Scenes.LoseWaitScene, Scene);
        Wait(1);
        Assert.Equal("Time Left\n 10:0:59", Text("TimeLeft"));

        for (int i = 0; i < 11; i++)
        {
            Click("SpeedUp");
        }
        // Eleven SpeedUp clicks shorten the wait so that two seconds bring back the last map, with
        // the player healed from 1 to 2 HP and the troll still at 4.
        Wait(2);
        Assert.Equal("JTestMap1", Scene);
        Assert.Equal(2, Unit("player").HP);
        Assert.Equal(4, Unit("troll").HP);
    }
}
