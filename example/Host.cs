// The host's input and screen: what a player clicks, presses and sees, read off the stand-in engine.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>On the screen: active, and not slid out of view (the screen spans 8 world units each way).</summary>
    public static bool Visible(Component c)
    {
        // Both conditions must hold: the object is active in the hierarchy, and it lies within 8
        // of the origin on x and within 10 on y, so a panel moved to y = -12 counts as hidden.
        Vector3 p = c.transform.position;
        return c.gameObject.activeInHierarchy && Math.Abs(p.x) < 8 && Math.Abs(p.y) < 10;
    }

    public static string Label(Button B)
    {
        // Strips leading and trailing asterisks, so a label shown as *Save* matches "Save"; a
        // button without a Text child gets the empty label.
        Text T = B.GetComponentInChildren<Text>();
        return T == null ? string.Empty : T.text.Trim('*');
    }

    /// <summary>Clicks the visible button with that object name or label, else the first whose label starts with it.</summary>
    public static bool Click(string name)
    {
        // An empty name is refused because every label starts with the empty string, so the prefix
        // search would press some button.
        if (name.Length == 0) { return false; }
        Button[] buttons = Object.FindObjectsOfType<Button>().Where(b => b.enabled && Visible(b)).ToArray();
        // An exact object name or label wins over any prefix match; among several matches the
        // first in FindObjectsOfType order is pressed.
        Button B = buttons.FirstOrDefault(b => b.name == name || Label(b) == name)
            ?? buttons.FirstOrDefault(b => Label(b).StartsWith(name, StringComparison.Ordinal));
        if (B == null) { return false; }
        B.onClick.Invoke();
        return true;
    }

    public static bool Mouse(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) { return false; }
        // Unlike Click there is no visibility check; true means only that an object with that name
        // was found.
        go.SendMessage("OnMouseDown");
        return true;
    }

    public static string Screen()
    {
        var sb = new StringBuilder("== " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "\n");
        foreach (Text T in Object.FindObjectsOfType<Text>().Where(t => Visible(t) && t.text.Length > 0))
        {
            // Rich-text tags are removed and line breaks become " | ", so "<b>Hi</b>\nthere"
            // prints as Hi | there on one line.
            string text = Regex.Replace(T.text, "<[^>]+>", string.Empty).Trim().Replace("\n", " | ");
            sb.Append(T.name).Append(": ").Append(text).Append('\n');
        }
        foreach (Image I in Object.FindObjectsOfType<Image>().Where(i => Visible(i) && i.name.Contains("Bar")))
        {
            sb.Append(I.name).Append(": ").Append(I.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>Runs one command line; false when the game should stop.</summary>
    public static bool Command(string line)
    {
        // Splits at the first space only, so "click Attack up" gives the verb click and the
        // argument Attack up.
        string[] parts = line.Trim().Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        switch (parts[0])
        {
            case "key":
                if (!Enum.TryParse(arg, true, out KeyCode key)) { Console.WriteLine("no key " + arg); return true; }
                PlayerLoop.Press(key);
                PlayerLoop.Frame();
                break;
            case "click":
                // A failed click or mouse still runs a frame, unlike a bad key or number.
                if (!Click(arg)) { Console.WriteLine("no button " + arg); }
                PlayerLoop.Frame();
                break;
            case "mouse":
                if (!Mouse(arg)) { Console.WriteLine("nothing named " + arg); }
                PlayerLoop.Frame();
                break;
            case "wait":
                // A dot is the decimal point and commas may group thousands; a bad number prints a
                // note and keeps the loop going.
                if (!float.TryParse(arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float seconds)) { Console.WriteLine("no number " + arg); return true; }
                PlayerLoop.Run(seconds);
                break;
            case "quit":
                return false;
            case "":
                return true;
            default:
                Console.WriteLine("commands: key NAME, click NAME, mouse NAME, wait SECONDS, quit");
                return true;
        }
        // Any command can start quitting, such as a second Escape on the map, so the loop stops on
        // PlayerLoop.Quitting and not only on quit.
        return !PlayerLoop.Quitting;
    }
}
