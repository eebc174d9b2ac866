namespace Algorithms
{
    // How PathFinderFast estimates the cost left to the end: MaxDXDY is the larger of the x and y distances
    public enum HeuristicFormula
    {
        MaxDXDY
    }
}
