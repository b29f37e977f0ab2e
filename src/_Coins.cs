/*
 * Inspector pair linking a coin button to its coinAmount value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class _Coins
{
    public Button coinBtn;
    public int coinAmount;
}
