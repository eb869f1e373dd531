/*
 * Resource accrual kinds Earned at 0 and Purchased at 1.
 */
using UnityEngine;



public enum ResourcesAccuralType
{
    Earned, //заработанные
    Purchased //купленные
}
