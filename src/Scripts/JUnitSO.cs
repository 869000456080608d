/*
 * Asset that holds a unit's starting setup. Pocket entries are written as name#count, and
 * ShoppingBonus multiplies the unit's sale prices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Unit", menuName = "Add JUnit", order = 1)]
public class JUnitSO : ScriptableObject
{
    public string Name;
    public int CR, Health;
    public List<string> PreWearedItems;
    [Header("usage name#count")]
    public List<string> PrePocketItems;
    public List<string> PreKnownOptions;
    public int StartGold=10;
    [Range(0.3f, 3f)]
    public float ShoppingBonus=1;
}
