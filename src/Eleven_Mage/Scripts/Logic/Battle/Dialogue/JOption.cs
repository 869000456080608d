/*
 * Serializable dialogue data: a JPhrase is one line of text with an emotion and a teller ID, and a
 * JOption bundles phrases with a selection label, enabled flags, a JCaseAction condition and a
 * list of actions.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public enum EmoType { NORMAL, ARG, HMM, JOLLY, PAIN, SAD }
[System.Serializable]
public class JPhrase
{
    public EmoType ET;
    public string Text;
    public string IDteller;

    public JPhrase()
    {
        ET = EmoType.NORMAL;
        IDteller = "foe";
        Text = "    ";
    }
}
[System.Serializable]
public class JOption
{
    private JOption parent;
    public int ID;
    public int GroupID;
    public string selectionText;
    public bool isEnabled;
    public bool isCaseOverEnabled;
    public List<JPhrase> Phrases;
    public JCaseAction Case;
    public List<JAction> Actions;

    public JOption()
    {
        isCaseOverEnabled = true;
        ID = -1;
        Phrases = new List<JPhrase>();
        Case = new JCaseAction();
        Actions = new List<JAction>();
        parent = this;
        selectionText = "...";
        isEnabled = false;
    }

    public JOption Clone()
    {
        JOption clone = new JOption();

        // Copies the public fields through JSON text instead of sharing references; parent is
        // private without SerializeField, so JsonUtility skips it and the clone's parent stays the
        // clone itself.
        string json = JsonUtility.ToJson(this);
        JsonUtility.FromJsonOverwrite(json, clone);

        return clone;
    }
}
