/*
 * Item data holding UV sets, an offset and footstep, fall and jump sounds. ResetUvs gives every UV
 * field a new UV and empties the tWE array.
 */
using UnityEngine;

[System.Serializable]
public class Coverage : Item
{
    public UV tC, tW, tE;
    public UV[] tWE;
    public UV EdC, EdW, EdE, EdWE;
    public UV WdC, WdW, WdE, WdWE;

    public float offset;

    public SFX footstep;
    public SFX fall;
    public SFX jump;

    public void ResetUvs()
    {
        tC = new UV();
        tW = new UV();
        tE = new UV();
        tWE = new UV[0];
        EdC = new UV();
        EdW = new UV();
        EdE = new UV();
        EdWE = new UV();
        WdC = new UV();
        WdW = new UV();
        WdE = new UV();
        WdWE = new UV();
    }
}
