/*
 * Serializable pair of a slot number and an amount for that slot, editable in the Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography.X509Certificates;

[Serializable]
public class CurrentSessionSlots
{
    public int slotNumber;
    public int slotAmount;
}
