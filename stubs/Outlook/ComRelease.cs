// Part of the Outlook stand-in. Outlook's objects reach the program as COM objects, which it frees with
// Marshal.ReleaseComObject. Mono's Marshal accepts only its own COM wrappers and throws for any other object,
// so the stand-in teaches it (through the Lib.Harmony package) to release the stand-in's objects as an RCW
// does its last reference: the count 0. Every other object still goes to Mono's own method.
using System.Runtime.InteropServices;
using HarmonyLib;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class ComRelease
    {
        internal static void Install()
        {
            new Harmony("Microsoft.Office.Interop.Outlook").Patch(typeof(Marshal).GetMethod("ReleaseComObject"),
                prefix: new HarmonyMethod(typeof(ComRelease).GetMethod("Prefix", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)));
        }

        static bool Prefix(object o, ref int __result)
        {
            if (o == null || o.GetType().Assembly != typeof(ComRelease).Assembly) return true;
            __result = 0;
            return false;
        }
    }
}
