/*
 * Battle tests: each starts a new game, walks to the forest and picks the bandit fight through the
 * dialog, then steers the fight with keys, clicks and waits. Results are read off the HP bars,
 * battle log, loot text and the units' gold, HP and items. Which buttons show comes from the
 * Animator triggers on JBattle.Buttons, and one test writes a private JBattle field by reflection.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests : Play
{
    public BattleTests() { NewGame(); }

    static JBattle JB { get { return Object.FindObjectOfType<JBattle>(); } }
    static float Bar(string name) { return GameObject.Find(name).GetComponent<UnityEngine.UI.Image>().fillAmount; }

    /// <summary>Walks to the forest and chooses the bandit's ATTK option, up to the first frame of the fight.</summary>
    static void FightBandit()
    {
        Visit("Forest");
        Choose("Fight!");
        SkipTalk();
        Wait(1.2f);
        Assert.True(JB.enabled);
    }

    [Fact]
    public void WinningWithF5GivesTheFoesGoldAndItemsAndClosesItsLocation()
    {
        FightBandit();
        Assert.Equal("battle_music", AudioManager.Instance.MusicSource.clip.name);
        Key(KeyCode.F5);
        Wait(3.5f);
        Assert.Equal("Player wins!\n+12gp\n potion", Text("Loot"));
        Unit player = Unit("player"), bandit = Unit("bandit");
        // The player's 10 starting gold plus the bandit's 12 gives 22, and the 2 starting potions
        // plus the looted one give 3.
        Assert.Equal(22, player.GetGold());
        Assert.Equal(3, player.GetCount("potion"));
        Assert.Equal(0, bandit.GetGold());
        Assert.Empty(bandit.BackPack);

        Wait(112);
        Assert.False(JB.enabled);
        Assert.Equal("map_music", AudioManager.Instance.MusicSource.clip.name);
        Assert.Equal(0, bandit.HP);
        Assert.Equal(2, player.HP);
        // The beaten foe's location is saved as closed and removed from the map, while Village
        // stays listed.
        Assert.False(DS.LocationSaver["Forest"]);
        Assert.Null(GameObject.Find("Forest"));
        Assert.Contains("Village: Village", Host.Screen());
    }

    [Fact]
    public void APlayerAttackThatTheFoeCannotGuardLowersItsHP()
    {
        FightBandit();
        Assert.Equal("UnHide", JB.Buttons[0].lastTrigger);
        Assert.Equal("Hide", JB.Buttons[3].lastTrigger);
        // Block is not clickable at the start of the fight, so Host.Click reports false.
        Assert.False(Host.Click("Block"));
        Assert.Equal(0.6f, Bar("FoeHPBar1"), 3);
        Key(KeyCode.UpArrow);
        Wait(0.5f);
        // The bar is still 0.6 half a second after the key; only after the Attack up choice does
        // it fall to 0.4.
        Assert.Equal(0.6f, Bar("FoeHPBar1"), 3);
        Wait(3.5f);
        Click("Attack up");
        Wait(1.2f);
        Assert.Equal(0.4f, Bar("FoeHPBar1"), 3);
        Assert.Contains("Wound!", Text("BattleLog"));
    }

    [Fact]
    public void GuardedFoeAttacksClashUnguardedOnesWoundAndDefeatCostsAThirdOfTheGold()
    {
        Unit("player").HP = 2;
        FightBandit();
        Wait(6.1f);
        JB.FoeMachine(0);
        Key(KeyCode.UpArrow);
        Wait(1.1f);
        Assert.Equal(0.4f, Bar("PlayerHPBar1"), 3);
        Assert.Contains("Block!", Text("BattleLog"));

        Wait(40);
        Assert.Equal("bandit wins.\n-3gp", Text("Loot"));
        // Defeat costs a third of the player's gold, rounded down: 10 / 3 = 3, so 10 - 3 = 7, and
        // the bandit's 12 become 15.
        Assert.Equal(7, Unit("player").GetGold());
        Assert.Equal(15, Unit("bandit").GetGold());
        Wait(112);
        Assert.Equal(0, Unit("player").HP);
        Assert.True(Unit("bandit").HP > 0);
        Assert.Contains("Forest: Forest", Host.Screen());
    }

    [Fact]
    public void SixRageTokensCostAnHPAndAtTheLastHPEndTheFightWhoseArmorHPEndsWithIt()
    {
        Unit player = Unit("player");
        player.AddItem(UM.IW.FindItem("mail"), 1);
        player.Wear("mail");
        Unit("bandit").HP = 1;
        FightBandit();
        // FoeBS is private, so reflection sets its RageTokens to 6, the count that costs an HP;
        // the bandit's single HP then ends the fight.
        object specs = typeof(JBattle).GetField("FoeBS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(JB);
        specs.GetType().GetField("RageTokens").SetValue(specs, 6);
        Wait(3.5f);
        Assert.StartsWith("Player wins!", Text("Loot"));
        Wait(112);
        Assert.Equal(4, player.HP);
    }

    [Fact]
    public void CharmsOfWornItemsHideButtonsAndArmorAddsHP()
    {
        Unit player = Unit("player");
        player.TakeOff("sword");
        player.AddItem(UM.IW.FindItem("mail"), 1);
        player.Wear("mail");
        FightBandit();
        // With the sword off and mail worn, buttons 0 and 2 hide and Attack up cannot be clicked,
        // while the second HP bar shows the armor's share.
        Assert.Equal("Hide", JB.Buttons[0].lastTrigger);
        Assert.Equal("Hide", JB.Buttons[2].lastTrigger);
        Assert.False(Host.Click("Attack up"));
        Assert.True(Host.Click("Attack mid"));
        Assert.Equal(0.8f, Bar("PlayerHPBar1"), 3);
        Assert.Equal(0.2f, Bar("PlayerHPBar2"), 3);
    }

    [Fact]
    public void AnImmortalFoeGoesBackToItsDialogWithItsHPRestored()
    {
        Visit("Tower");
        Choose("Duel me.");
        SkipTalk();
        Wait(1.2f);
        Key(KeyCode.F5);
        Wait(116);
        Assert.Equal(4, Unit("mage").HP);
        Assert.Equal("tower", JDC.JDM.CurrentDialog.name);
        Assert.Equal("Another visitor. Speak.", Text("FoeSays"));
        Assert.Equal(40, Unit("player").GetGold());
    }
}
