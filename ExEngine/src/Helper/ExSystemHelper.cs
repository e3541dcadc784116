/*
 * Looks up a type by name across every assembly loaded in the current AppDomain. It returns the
 * first match, or null if none is found.
 */
using System;

namespace ExEngine.Helper
{
    public class ExSystemHelper
    {
        private ExSystemHelper()
        {
        }

        public static Type FindType(string typeName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Assembly.GetType returns null rather than throwing when the type is missing. The
                // name must be namespace-qualified, and when two assemblies define the same name,
                // the earlier one in load order wins.
                Type type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
