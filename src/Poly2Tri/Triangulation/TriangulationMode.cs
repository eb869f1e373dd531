/*
 * Three triangulation modes: Unconstrained 0, Constrained 1 and Polygon 2.
 */
namespace Poly2Tri.Triangulation
{
    public enum TriangulationMode
    {
        Unconstrained,
        Constrained,
        Polygon
    }
}
