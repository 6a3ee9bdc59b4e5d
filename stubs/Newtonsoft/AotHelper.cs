// Stand-in for Newtonsoft.Json.Utilities.AotHelper, which exists only in Unity's own fork of Newtonsoft.Json
// (not in the NuGet package). There it keeps generic types from being stripped in AOT (IL2CPP) builds;
// under .NET nothing is stripped, so the call only has to exist.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }
    }
}
