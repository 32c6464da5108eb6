// Stand-in for SLua's Lua bindings (SLua), handing all Lua work to MoonSharp: every
// [CustomLuaClass] type is registered with its [DoNotToLua] members removed.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Loaders;
using UnityEngine;

namespace SLua
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class CustomLuaClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class DoNotToLuaAttribute : Attribute { }

    public class LuaSvr
    {
        private static Type[] luaClasses;
        public bool inited;
        public LuaState luaState;

        public void init(Action<int> tick, Action complete)
        {
            luaState = new LuaState();
            if (luaClasses == null) luaClasses = Register();
            foreach (var t in luaClasses) luaState.script.Globals[t.Name] = UserData.CreateStatic(t);
            inited = true;
            complete();
        }

        private static Type[] Register()
        {
            var stubs = typeof(LuaSvr).Assembly.GetName().Name;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == stubs))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(CustomLuaClassAttribute))).ToArray();
            foreach (var t in types)
            {
                var descriptor = (StandardUserDataDescriptor)UserData.RegisterType(t);
                foreach (var m in t.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (m.IsDefined(typeof(DoNotToLuaAttribute))) descriptor.RemoveMember(m.Name);
                }
            }
            return types;
        }
    }

    public class LuaState : IDisposable
    {
        /// <summary>Gives the bytes of the module that Lua's require asks for by name.</summary>
        public static Func<string, byte[]> loaderDelegate;
        internal Script script = new Script();

        static LuaState()
        {
            // MoonSharp takes the UnityEngine stand-ins for Unity and would load scripts from Unity's
            // Resources; marking its platform detection as done keeps it a plain .NET program.
            typeof(Script).Assembly.GetType("MoonSharp.Interpreter.Platforms.PlatformAutoDetector")
                .GetField("m_AutoDetectionsDone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        public LuaState()
        {
            script.Options.ScriptLoader = new Loader();
        }

        /// <summary>A Lua function comes back as a LuaFunction, nil as null; setting null clears the name.</summary>
        public object this[string name]
        {
            get
            {
                var v = script.Globals.Get(name);
                return v.Type == DataType.Function ? new LuaFunction(script, v) : v.ToObject();
            }
            set { script.Globals[name] = value; }
        }

        public void doString(string chunk) => Run(chunk, null);

        /// <summary>A syntax or runtime error is thrown with Lua's message, chunk name and line.</summary>
        public bool doBuffer(byte[] bytes, string chunkName, out object ret)
        {
            ret = Run(Encoding.UTF8.GetString(bytes), chunkName).ToObject();
            return true;
        }

        private DynValue Run(string chunk, string chunkName)
        {
            try { return script.DoString(chunk, null, chunkName); }
            catch (InterpreterException e) { throw new Exception(e.DecoratedMessage ?? e.Message, e); }
        }

        public void Dispose() => script = null;

        private class Loader : ScriptLoaderBase
        {
            public override object LoadFile(string file, Table globalContext) => loaderDelegate(file);
            public override string ResolveModuleName(string modname, Table globalContext) => modname;
            public override bool ScriptFileExists(string name) => true;
        }
    }

    public class LuaFunction
    {
        private readonly Script script;
        private readonly DynValue function;

        internal LuaFunction(Script script, DynValue function)
        {
            this.script = script;
            this.function = function;
        }

        /// <summary>A Lua error goes to Debug.LogError and the call returns null.</summary>
        public object call()
        {
            try { return script.Call(function).ToObject(); }
            catch (InterpreterException e)
            {
                Debug.LogError(e.DecoratedMessage ?? e.Message);
                return null;
            }
        }
    }
}
