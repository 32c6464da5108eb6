/*
 * Declares positions that convert to a Unity vector and measure integer distances to other
 * positions, both plain and Manhattan, with squared variants of each.
 */
using UnityEngine;

namespace BraraVan.Base
{
    public interface IPosition
    {
        Vector3 ToVector();
        int GetDistanceTo(IPosition other);
        int GetSqrDistanceTo(IPosition other);
        int GetManhattanDistanceTo(IPosition other);
        int GetSqrManhattanDistanceTo(IPosition other);
    }
}
