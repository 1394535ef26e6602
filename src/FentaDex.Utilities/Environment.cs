using System;
using System.Linq;

namespace FentaDex.Utilities
{
    public static class Environment
    {
        /// <summary>
        /// Checks a class for a method name
        /// </summary>
        /// <typeparam name="T">Class to check for method</typeparam>
        /// <param name="methodName">String matching the method name</param>
        /// <returns></returns>
        public static bool MethodExists<T>(string methodName)
        {
            // Only public methods count, inherited ones included, and any overload with this
            // exact, case-sensitive name matches.
            return typeof(T).GetMethods().Any(x => x.Name == methodName);
        }


        public static string GetDataDirectoryPath()
        {
            // The domain's "DataDirectory" value must be set; otherwise ToString on null throws.
            return AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
        }
    }
}
