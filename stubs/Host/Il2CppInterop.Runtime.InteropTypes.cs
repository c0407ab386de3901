// Stand-in for Il2CppInterop.Runtime.InteropTypes (host library API the mod calls).
namespace Il2CppInterop.Runtime.InteropTypes
{
    public partial class Il2CppObjectBase
    {
        static long _next;
        // A unique native-looking address per object.
        public nint Pointer { get; set; } = (nint)(0x10000 + 16 * System.Threading.Interlocked.Increment(ref _next));
        public T TryCast<T>() => this is T t ? t : default;
    }
}
