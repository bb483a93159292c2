// Stand-in for MonoMod's namespaces, which src/ only names in usings.
namespace MonoMod.Cil
{
    public class ILContext
    {
    }
}

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
    }
}
