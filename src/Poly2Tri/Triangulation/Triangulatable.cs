/*
 * Contract for a shape that goes into triangulation. It supplies its points and a
 * TriangulationMode, is prepared with a TriangulationContext, and holds DelaunayTriangle objects
 * that callers add one at a time or in bulk and can clear.
 */
using System.Collections.Generic;


namespace Poly2Tri.Triangulation
{
    public interface Triangulatable
    {
        IList<TriangulationPoint> Points { get; }
        IList<Poly2Tri.Triangulation.Delaunay.DelaunayTriangle> Triangles { get; }
        TriangulationMode TriangulationMode { get; }

        void PrepareTriangulation(TriangulationContext tcx);
        void AddTriangle(Poly2Tri.Triangulation.Delaunay.DelaunayTriangle t);
        void AddTriangles(IEnumerable<Poly2Tri.Triangulation.Delaunay.DelaunayTriangle> list);
        void ClearTriangles();
    }
}
