// Stand-in for the PowerBuilder runtime's side of PBNI: it creates n_signPDF on a session and calls its methods by
// id with PowerBuilder values, as a PowerBuilder script would. It is not PowerBuilder's code.
using System;
using System.Runtime.InteropServices;

internal unsafe sealed class PowerBuilderHost : IDisposable
{
    private readonly IPB_Session* session = (IPB_Session*)NativeMemory.AllocZeroed((nuint)sizeof(IPB_Session));

    internal n_signPDF* Object { get; }

    internal PowerBuilderHost()
    {
        Object = Module1.Create(session);
    }

    // The message of the exception raised on the session, or null.
    internal string Exception
    {
        get { return Marshal.PtrToStringUni(session->Exception); }
    }

    // Returns the handler's result; returned gets the call's return value, left at int.MinValue when none is set.
    internal int Call(n_signPDFMethod method, out int returned, params object[] args)
    {
        IPB_Value* values = stackalloc IPB_Value[args.Length + 1];
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] is string text)
                values[i].String = Marshal.StringToHGlobalUni(text);
            else
                values[i].Value = Convert.ToInt32(args[i]);
        }
        IPB_Arguments arguments = new IPB_Arguments { Count = args.Length, Values = values };
        IPB_Value ret = new IPB_Value { Value = int.MinValue };
        PBCallInfo ci = new PBCallInfo { pArgs = &arguments, returnValue = &ret };
        int result = Module1.Invoke(Object, method, &ci);
        for (int i = 0; i < args.Length; i++)
            Marshal.FreeHGlobal(values[i].String);
        returned = ret.Value;
        return result;
    }

    public void Dispose()
    {
        Module1.Destroy(Object);
        Marshal.FreeHGlobal(session->Exception);
        NativeMemory.Free(session);
    }
}
