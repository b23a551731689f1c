// Stand-in for ICSharpCode.UAC's COM elevation: no UAC prompt here, the class is created in-process.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ICSharpCode.UAC
{
    public static class COMElevation
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// Creates the loaded COM-visible class whose Guid is clsid, through the interface iid.
        /// </summary>
        public static T Start<T>(Guid clsid, Guid iid)
        {
            if (typeof(T).GUID != iid)
                throw new COMException("no such interface", E_NOINTERFACE);
            // The class is found by Guid among assemblies already loaded in this process, not
            // through the registry as COM activation finds it.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var type in typesOf(assembly))
                    if (type != null && type.IsClass && type.IsDefined(typeof(GuidAttribute), false) && type.GUID == clsid)
                    {
                        if (!typeof(T).IsAssignableFrom(type))
                            throw new COMException("no such interface", E_NOINTERFACE);
                        return (T)Activator.CreateInstance(type);
                    }
            throw new COMException("class not registered", REGDB_E_CLASSNOTREG);
        }

        private static Type[] typesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }
    }
}
