/*
 * Shared delegate shapes for callbacks: void and value-returning ones with up to three arguments,
 * one that also gets a string progress callback, and a sender-plus-args event form.
 */
namespace VELTEVIK.Types.Delegates
{
    public delegate void VoidDelegate();
    public delegate void VoidDelegate<T>(T arg);
    public delegate void VoidDelegate<T1, T2>(T1 arg1, T2 arg2);
    public delegate void VoidDelegate<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
    public delegate R ReturnValueDelegate<R>();
    public delegate R ReturnValueDelegate<R, T>(T arg);
    public delegate R ReturnValueDelegateWithProgress<R, T>(T arg, VoidDelegate<string> progress);
    public delegate void LocalEventDelegate<T>(object sender, T args);
}
