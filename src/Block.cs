/*
 * Defines a placeable construction item whose data is a set of texture coordinate entries for its
 * tile variants, plus flags for connection, lighting, breaking, fuel and sounds. ResetUvs clears
 * all texture entries back to defaults. Copy builds a fresh instance and fills it through
 * CopyValues, which copies the base item fields before the block-specific ones.
 */
using UnityEngine;

[System.Serializable]
public class Block : Item {

    public int orderId;
    public UV[] tC;

    /// <summary>
    /// Each of these entries is reset by ResetUvs and copied by CopyValues, so a new variant field
    /// has to be added in both places.
    /// </summary>
    public UV tN, tS, tW, tE, tNW, tNE, tSW, tSE, tNiW, tNiE, tNiWE, tSiW, tSiE, tSiWE, tWiN, tWiS, tWiNS, tEiN, tEiS, tEiNS;

    //diagonal connected
    public UV dcNW, dcNE, dcSW, dcSE, dncNW, dncNE, dncSW, dncSE;

    public bool hasDiagonals;
    public bool hasCorners;

    public bool breakableByPickaxe = true;

    public bool platform;
    public bool transparent;
    public bool notConnectable;

    public bool allowDiagonalOnTopCorner;
    public bool allowDiagonalOnBottomCorner;

    public float lightEmission;
    public Color lightEmissionColor;
    public float lightBlocking;

    public byte resistance;
    public PlacementPattern placementPatter;

    public bool isFuel;
    public float fuelTime;

    public bool breakableByAxe;

    public Particle hitParticles;
    public SFX hitSound;
    public SFX putSound;

    public SFX footstep;
    public SFX fall;
    public SFX jump;

    /// <summary>
    /// Fixed to Construction for every block; the setter discards any assigned value, so the
    /// category cannot be changed per instance.
    /// </summary>
    public override Category Category
    {
        get
        {
            return Category.Construction;
        }

        set
        {
            // does nothing
        }
    }

    public void ResetUvs()
    {
        // A zero-length array rather than null, so tC.Length is 0 after a reset.
        tC = new UV[0];

        tN = new UV();
        tS = new UV();
        tW = new UV();
        tE = new UV();

        tNW = new UV();
        tNE = new UV();
        tSW = new UV();
        tSE = new UV();

        tNiW = new UV();
        tNiE = new UV();
        tNiWE = new UV();

        tSiW = new UV();
        tSiE = new UV();
        tSiWE = new UV();

        tWiN = new UV();
        tWiS = new UV();
        tWiNS = new UV();

        tEiN = new UV();
        tEiS = new UV();
        tEiNS = new UV();

        dcNW = new UV();
        dcNE = new UV();
        dcSW = new UV();
        dcSE = new UV();

        dncNW = new UV();
        dncNE = new UV();
        dncSW = new UV();
        dncSE = new UV();

        // The two flags are cleared together with the coordinates, so no diagonal or corner
        // variants stay marked.
        hasDiagonals = false;
        hasCorners = false;
    }

    public override Item Copy()
    {
        // CreateInstance is required because Block derives from ScriptableObject through Item; the
        // new instance keeps field defaults until CopyValues overwrites them.
        Item item = ScriptableObject.CreateInstance<Block>();
        CopyValues(item);
        return item;
    }

    protected override void CopyValues(Item item)
    {
        // Precondition: item must be a Block, as Copy creates it; for any other Item the as-cast
        // yields null and the first field write throws a NullReferenceException.
        base.CopyValues(item);
        Block block = item as Block;
        block.orderId = orderId;
        // Assigning the array copies only the reference, so the source and the copy share one tC
        // array, and an element changed through either is seen by both.
        block.tC = tC;
        block.tN = tN;
        block.tS = tS;
        block.tW = tW;
        block.tE = tE;

        block.tNW = tNW;
        block.tNE = tNE;
        block.tSW = tSW;
        block.tSE = tSE;

        block.tNiW = tNiW;
        block.tNiE = tNiE;
        block.tNiWE = tNiWE;

        block.tSiW = tSiW;
        block.tSiE = tSiE;
        block.tSiWE = tSiWE;

        block.tWiN = tWiN;
        block.tWiS = tWiS;
        block.tWiNS = tWiNS;

        block.tEiN = tEiN;
        block.tEiS = tEiS;
        block.tEiNS = tEiNS;

        block.dcNW = dcNW;
        block.dcNE = dcNE;
        block.dcSW = dcSW;
        block.dcSE = dcSE;

        block.dncNW = dncNW;
        block.dncNE = dncNE;
        block.dncSW = dncSW;
        block.dncSE = dncSE;

        block.hasDiagonals = hasDiagonals;
        block.hasCorners = hasCorners;
        block.breakableByPickaxe = breakableByPickaxe;
        block.breakableByAxe = breakableByAxe;

        block.platform = platform;
        block.transparent = transparent;
        block.notConnectable = notConnectable;

        block.allowDiagonalOnTopCorner = allowDiagonalOnTopCorner;
        block.allowDiagonalOnBottomCorner = allowDiagonalOnBottomCorner;

        block.lightEmission = lightEmission;
        block.lightEmissionColor = lightEmissionColor;
        block.lightBlocking = lightBlocking;

        block.resistance = resistance;
        block.placementPatter = placementPatter;

        block.isFuel = isFuel;
        block.fuelTime = fuelTime;

        block.hitParticles = hitParticles;
        block.hitSound = hitSound;
        block.putSound = putSound;
        block.footstep = footstep;
        block.fall = fall;
        block.jump = jump;
    }
}
