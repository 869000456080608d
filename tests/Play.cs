using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays a fresh game from the menu, with its own save folder.</summary>
public abstract class Play : IDisposable
{
    /// <summary>
    /// A new temp folder per test instance keeps saves from leaking between tests.
    /// </summary>
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected Play()
    {
        // Set before Scenes.Start so the game started there saves under DataPath. The variable is
        // process-wide, which is why parallel tests are turned off.
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Console.SetError(TextWriter.Null);
        Scenes.Start();
    }

    public void Dispose()
    {
        if (Directory.Exists(DataPath)) { Directory.Delete(DataPath, true); }
    }

    /// <summary>
    /// Looked up on every access, so they follow whichever scene is loaded now.
    /// </summary>
    protected static UnitManager UM { get { return Object.FindObjectOfType<UnitManager>(); } }
    protected static DataSaver DS { get { return Object.FindObjectOfType<DataSaver>(); } }
    protected static Unit Unit(string name) { return UM.GetUnitByName(name); }
    protected static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

    protected static void Click(params string[] names)
    {
        foreach (string name in names)
        {
            Assert.True(Host.Click(name), "no button " + name + " on\n" + Host.Screen());
            // One frame per click lets it take effect before the next one.
            PlayerLoop.Frame();
        }
    }

    protected static void Key(KeyCode key) { PlayerLoop.Press(key); PlayerLoop.Frame(); }
    protected static void Wait(float seconds) { PlayerLoop.Run(seconds); }
    protected static string Text(string name) { return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text; }

    protected static JDialogClass JDC { get { return Object.FindObjectOfType<JDialogClass>(); } }

    /// <summary>Clicks a location and waits for the traveller to arrive and the screen wipe to pass.</summary>
    protected static void Visit(string location)
    {
        Assert.True(Host.Mouse(location), location + " is not on the map");
        // Five seconds covers the trip and the screen wipe.
        Wait(5);
    }

    /// <summary>Skips the talk with Space until the option shows, selects it with the arrows and chooses it.</summary>
    protected static void Choose(string option)
    {
        // Capped at 300 presses, so an option that never shows up fails at the assert below.
        for (int i = 0; i < 300 && !JDC.TextOutBox.text.Contains(option); i++)
        {
            Key(KeyCode.Space);
            Wait(0.1f);
        }
        int index = JDC.JDM.ActiveOptions.FindIndex(o => o.selectionText == option);
        Assert.True(index >= 0, option + " is not offered: " + JDC.TextOutBox.text);
        while (JDC.JDM.CurSel != index)
        {
            Key(KeyCode.DownArrow);
        }
        Key(KeyCode.Return);
        Wait(0.1f);
    }

    /// <summary>Skips the talk that follows a choice, up to the next options.</summary>
    protected static void SkipTalk()
    {
        // The dialog object may be gone once the talk ends, hence the null check.
        for (int i = 0; i < 300 && JDC != null && JDC.isTalking; i++)
        {
            Key(KeyCode.Space);
            Wait(0.1f);
        }
        Wait(0.1f);
    }

    /// <summary>New game in slot 1, on the map.</summary>
    protected static void NewGame()
    {
        Click("New");
        Wait(0.5f);
        Click("Slot1");
        Wait(0.5f);
    }
}
