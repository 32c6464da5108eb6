/*
 * Test fixtures for Lua bindings. They cover two interfaces with the same foo signature, a
 * two-value enum, and an interface and delegates using plain, out and ref parameters with int and
 * TestClass types.
 */
namespace NLuaTest.Mock {
    public interface IFoo1 {
        int foo();
    }
    public interface IFoo2 {
        int foo();
    }
    public enum TestEnum {
        ValueA, ValueB
    }
    /// <summary>
    /// Each method from test1 to test7 has a delegate below, TestDelegate1 to TestDelegate7, with
    /// the same signature.
    /// </summary>
    public interface ITest {
        int test1(int a, int b);
        int test2(int a, out int b);
        void test3(int a, ref int b);
        TestClass test4(int a, int b);
        int test5(TestClass a, TestClass b);
        int test6(int a, out TestClass b);
        void test7(int a, ref TestClass b);
        int intProp {
            get;
            set;
        }
        TestClass refProp {
            get;
            set;
        }
    }
    public delegate int TestDelegate1(int a, int b);
    public delegate int TestDelegate2(int a, out int b);
    public delegate void TestDelegate3(int a, ref int b);
    public delegate TestClass TestDelegate4(int a, int b);
    public delegate int TestDelegate5(TestClass a, TestClass b);
    public delegate int TestDelegate6(int a, out TestClass b);
    public delegate void TestDelegate7(int a, ref TestClass b);
}
