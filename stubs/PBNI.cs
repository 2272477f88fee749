// Stand-in for PowerBuilder's PBNI call structures (PBCallInfo, IPB_Arguments, IPB_Value, IPB_Session) and for the
// JVM's JNIEnv_: plain structs in native memory, so that Module1's handlers run without PowerBuilder or a JVM.
// It is not PowerBuilder's or the JDK's code, and holds only what the project reads and writes.
using System;
using System.Runtime.InteropServices;

public unsafe struct PBCallInfo
{
    public IPB_Arguments* pArgs;
    public IPB_Value* returnValue;
}

public unsafe struct IPB_Arguments
{
    public int Count;
    public IPB_Value* Values;
}

public struct IPB_Value
{
    // An integer, long or boolean argument or return value.
    public int Value;
    // A string argument: UTF-16 text in native memory.
    public IntPtr String;
}

public struct IPB_Session
{
    // The message of the exception raised on the session, UTF-16 text in native memory.
    public IntPtr Exception;

    public string GetString(IntPtr pbstring)
    {
        return Marshal.PtrToStringUni(pbstring);
    }

    // Returns PBX_OK, as the session's ThrowException does once the exception is raised.
    public int ThrowException(string message)
    {
        Exception = Marshal.StringToHGlobalUni(message);
        return 0;
    }
}

public unsafe struct JNIEnv_
{
    // The JNI function table.
    public IntPtr* functions;
}
