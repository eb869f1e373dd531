/*
 * Integer 2D point; the float constructor truncates toward zero, e.g. (2.9, -1.7) gives (2, -1).
 */
using UnityEngine;

class LogicPoint
{
	public int x, y;
	public LogicPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
	public LogicPoint(float x, float y)
	{
		this.x = (int)x;
		this.y = (int)y;
	}
	public bool IsZero()
	{
		return ((x == 0) && (y == 0));	
	}
}
