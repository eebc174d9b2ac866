/*
 * Ore item holding UV texture data in the arrays tC and tNSWE and in single UV fields, plus fuel
 * settings.
 */
using UnityEngine;

[System.Serializable]
public class Ore : Item {

    public UV[] tC;
    public UV[] tNSWE;

    public UV tN, tS, tW, tE, tNS, tWE, tNW, tNE, tSW, tSE, tNSW, tNSE, tNWE, tSWE;

    public bool isFuel;
    public float fuelTime;
}
