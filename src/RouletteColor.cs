/*
 * Packed 32-bit colours for the roulette sector kinds, kept as public constants for other code to
 * use.
 */
using UnityEngine;

public class RouletteColor
{
	public const uint DEFAULT_SECTOR_COLOR		= 0xffffca34;
	public const uint DIAMOND_SECTOR_COLOR	= 0xff02ffac;
	public const uint STONE_SECTOR_COLOR		= 0xffe684ff;
	public const uint PECTA_SECTOR_COLOR		= 0xffff8e18;
	public const uint LIGHT_SECTOR_COLOR		= 0xff78e10b;
	public const uint KEY_SECTOR_COLOR		= 0xff79c0fe;
}
