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
        Assert.Equal("Меч", UM.IW.FindItem("sword").ShortName);
        Assert.Equal("Зелье", Unit("player").BackPack[0].ShortName);
        Assert.Equal(Langs.RUS, DS.Lang);
    }

    [Fact]
    public void DataSavedToASlotLoadsBackWithMapLastLocationQuestsAndLocations()
    {
        NewGame();
        DS.LastLoc = "Forest";
        DS.Quests[0].status = 2;
        DS.SaveLoc("Cave", true);
        DS.SaveToJson("save_data");

        DS.LastLoc = "none";
        DS.Map = "menu";
        DS.Quests[0].status = 1;
        DS.SaveLoc("Cave", false);
        DS.LoadFromJson("save_data");

        Assert.Equal("Forest", DS.LastLoc);
        Assert.Equal("intro_demo", DS.Map);
        Assert.Equal(2, DS.Quests[0].status);
        Assert.True(DS.LocationSaver["Cave"]);
        Assert.True(File.Exists(Path.Combine(DataPath, "saves", "1", "save_data.json")));
    }
}
