using UnityEngine;


/// <summary>
/// Nine positions in reading order, row by row from the upper left, so value = row * 3 + column;
/// for example LowerMiddle = 2 * 3 + 1 = 7.
/// </summary>
public enum ScreenPosition {
	/// <summary>
	/// Блок стилей, находящися в левом верхнем углу экрана
	/// </summary>
	UpperLeft,
	/// <summary>
	/// Блок стилей, находящися в центре верхней части экрана
	/// </summary>
	UpperMiddle,
	/// <summary>
	/// Блок стилей, находящися в правом верхнем углу экрана
	/// </summary>
	UpperRight,
	/// <summary>
	/// Блок стилей, находящися в левой, вертикальной части экрана
	/// </summary>
	Left,
	/// <summary>
	/// Центральный блок стилей
	/// </summary>
	Middle,
	/// <summary>
	/// Блок стилей, находящися в правой, вертикальной части экрана
	/// </summary>
	Right,
	/// <summary>
	/// Блок стилей, находящися в левом нижнем углу экрана
	/// </summary>
	LowerLeft,
	/// <summary>
	/// Блок стилей, находящися в центре нижней части экрана
	/// </summary>
	LowerMiddle,
	/// <summary>
	/// Блок стилей, находящися в правом нижнем углу экрана
	/// </summary>
	LowerRight
}
