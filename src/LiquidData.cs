/*
 * Serializable description of a liquid: its id, its name and its icon sprite.
 */
using UnityEngine;

[System.Serializable]
public class LiquidData {
    public LiquidID id;
    public string name;
    public Sprite icon;
}
