/*
 * Eight link directions numbered 0 to 7, with None set to -1.
 */
using System;


using UnityEngine;

using Random = UnityEngine.Random;

internal enum LinkElementType
{
    None = -1,
    VerticalUp,
    VerticalDown,
    HorizontalLeft,
    HorizontalRight,
    DiagonalUpLeft,
    DiagonalUpRight,
    DiagonalDownLeft,
    DiagonalDownRight,
}
