// Stand-in for the legacy engine's COM interop interfaces (QBPOS.IQBPOSService, QBPOS.IServiceCallback),
// with the members POSService calls.
namespace QBPOS
{
    public interface IServiceCallback
    {
        void CommandNotify(string command);
        void StateNotify(string state);
        void EventNotify(string eventStr);
    }

    public interface IQBPOSService
    {
        void AttachCallback(IServiceCallback callback);
        string REPLCommand(string command);
        string RESTQuery(string query);
        void Execute(string command, string param);
    }
}
