// Stand-in for the Poly2Tri triangulation library (not its code): bare types that
// src/Poly2Tri/Triangulation/Triangulatable.cs names. No package serves them and no member is called.
namespace Poly2Tri.Triangulation
{
	public class TriangulationPoint { }

	public abstract class TriangulationContext { }
}

namespace Poly2Tri.Triangulation.Delaunay
{
	public class DelaunayTriangle { }
}
