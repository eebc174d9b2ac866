// Kind of cell a Misc occupies (Misc.markedBlocks)
public enum MarkedType {
    Normal
}
