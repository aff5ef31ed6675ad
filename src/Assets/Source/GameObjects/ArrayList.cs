/*
 * Declares an empty generic class with no members; Device.cs aliases ArrayList to
 * System.Collections.ArrayList instead.
 */
using System.Collections;

namespace Assets.Source.GameObjects
{
    internal class ArrayList<T>
    {
    }
}
