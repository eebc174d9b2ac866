/*
 * Heuristic choices for PathFinderFast; its Key always uses the larger of the x and y distances.
 */
namespace Algorithms
{
    public enum HeuristicFormula
    {
        MaxDXDY
    }
}
