/*
 * Serializable condition data: JSubCase holds one test (type, recipient, case ID, quantity and an
 * operand defaulting to OR), and JCaseAction is a JSubCase that also carries a list of further
 * subcases.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class JSubCase
{
    public CaseSub SubCaseOperand;
    public CaseType CType;
    public string IDrecipient;
    public string IDcase;
    public int Qnty;
    public JSubCase()
    {
        Qnty = 1;
        IDrecipient = "none";
        IDcase = "none";
        CType = CaseType.NONE;
        SubCaseOperand = CaseSub.OR;
    }
}
[System.Serializable]
public class JCaseAction : JSubCase
{
    public List<JSubCase> Subcases;
    public JCaseAction()
    {
        Qnty = 1;
        Subcases = new List<JSubCase>();
        IDrecipient = "none";
        IDcase = "none";
        CType = CaseType.NONE;
    }
}
