// What a needed block of a NeededSet asks for: None is a front block, Back* a back block;
// *Indestructible blocks cannot be broken while the item stands on them
public enum NeededType
{
    None,
    BackNeeded,
    NeededIndestructible,
    BackNeededIndestructible
}
