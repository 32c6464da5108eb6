/*
 * Plain value type of four floats and an int mode, bound to Lua by SLua.
 */
using SLua;
[CustomLuaClass]
public struct foostruct
{
    public float x;
    public float y;
    public float z;
    public float w;
    public int mode;
}
