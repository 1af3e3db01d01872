/*
 * A plain data holder with two int and two bool dialog fields.
 */
using UnityEngine;

public class GameToMenu
{
    public int packFinishDialog;
    public int packShowDialog;

    public bool gameFinishDialog;
    public bool epilogueFinishDialog;
}
