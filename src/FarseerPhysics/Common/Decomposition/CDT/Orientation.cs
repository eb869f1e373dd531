/*
 * Three orientation values, CW, CCW and Collinear, numbered 0 to 2 in order.
 */
namespace FarseerPhysics.Common.Decomposition.CDT
{
	public enum Orientation
	{
		CW,
		CCW,
		Collinear
	}
}
