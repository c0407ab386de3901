// Stand-in for LabFusion.SDK.Modules: module message handlers, registered by type and found by the
// type's full name, which both sides share.
using System.Collections.Generic;
using LabFusion.Network;

namespace LabFusion.SDK.Modules
{
    public abstract partial class ModuleMessageHandler
    {
        protected virtual void OnHandleMessage(ReceivedMessage received) { }
        internal void Handle(ReceivedMessage received) => OnHandleMessage(received);
    }
    public partial class ModuleMessageManager
    {
        static readonly Dictionary<string, ModuleMessageHandler> _handlers = new();

        public static void RegisterHandler<T>() where T : ModuleMessageHandler, new()
            => _handlers[typeof(T).FullName] = new T();

        internal static void Deliver(string name, ReceivedMessage msg)
        {
            if (_handlers.TryGetValue(name, out var h)) h.Handle(msg);
        }
    }
}
