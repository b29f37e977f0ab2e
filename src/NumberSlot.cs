/*
 * Inspector pair linking a slot button to its slot index.
 */
using System;
using UnityEngine.UI;

[Serializable]
public class NumberSlot
{
    public Button slotBtn;

    public int slotIndex;
}
