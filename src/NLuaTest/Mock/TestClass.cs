namespace NLuaTest.Mock {
    /// <summary>
    /// The reference type in the binding test shapes.
    /// </summary>
    public class TestClass {
    }
}
