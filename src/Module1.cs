/*
 * Implements native-facing entry points that read and write fields of an n_signPDF block at fixed
 * byte offsets, and raises Java exceptions through a JNI function table. All entry points except
 * NoOperation first require an exact argument count and return -1 without setting a return value
 * if that check fails. They then read 1-based arguments and store their result in the call's
 * return slot. ReleaseBuffer and DeleteField catch exceptions, pass them to throwsException2PB
 * with the session read from self, and set the return value to -1.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

static internal unsafe partial class Module1
{
    /// <summary>
    /// These offsets are read and written through raw pointers below, so each must match where its
    /// field lies inside the n_signPDF block.
    /// </summary>
    private const int BufferOffset = 4;
    private const int BufferLengthOffset = 8;
    private const int OptionFlagOffset = 12;
    private const int ExtraFlagOffset = 15;
    private const int LongValueOffset = 28;
    private const int SessionOffset = 32;

    // Slots of FindClass and ThrowNew in the JNI function table.
    private const int FindClassIndex = 6;
    private const int ThrowNewIndex = 14;

    /// <summary>
    /// When FindClass returns null, ThrowNew is skipped and nothing further is raised here.
    /// </summary>
    internal static void ThrowJavaException(JNIEnv_* env, sbyte* classPath, sbyte* msg)
    {
        IntPtr cls = ((delegate* unmanaged<JNIEnv_*, sbyte*, IntPtr>)env->functions[FindClassIndex])(env, classPath);
        if (cls != IntPtr.Zero)
        {
            ((delegate* unmanaged<JNIEnv_*, IntPtr, sbyte*, int>)env->functions[ThrowNewIndex])(env, cls, msg);
        }
    }

    /// <summary>
    /// Returns nonzero when the call info or its arguments are missing, or when the caller did not
    /// pass exactly argCount arguments.
    /// </summary>
    internal static int validaPBCallInfo(PBCallInfo* ci, int argCount)
    {
        // The checks short-circuit left to right, so pArgs is only dereferenced once ci is known
        // to be non-null.
        if (ci == null || ci->pArgs == null || ci->pArgs->Count != argCount)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Stores the value in the call's return slot and always returns 0.
    /// </summary>
    internal static int devolveInteiro(PBCallInfo* ci, int value)
    {
        ci->returnValue->Value = value;
        return 0;
    }

    /// <summary>
    /// Takes an int, so it writes exactly as devolveInteiro does.
    /// </summary>
    internal static int devolveLong(PBCallInfo* ci, int value)
    {
        ci->returnValue->Value = value;
        return 0;
    }

    internal static int devolveBoolean(PBCallInfo* ci, bool value)
    {
        ci->returnValue->Value = value ? 1 : 0;
        return 0;
    }

    // The index of an argument is 1-based, as PowerBuilder counts them.
    internal static short getBoolFromParam(IPB_Arguments* args, int index)
    {
        // Any nonzero argument becomes 1, so a value of 5 yields 1 and 0 yields 0.
        return (short)(args->Values[index - 1].Value != 0 ? 1 : 0);
    }

    internal static int getLongFromParam(IPB_Arguments* args, int index)
    {
        return args->Values[index - 1].Value;
    }

    internal static string getStringFromParam(IPB_Session* session, IPB_Arguments* args, int index)
    {
        // The argument holds a string handle, which the session turns into a managed string.
        return session->GetString(args->Values[index - 1].String);
    }

    /// <summary>
    /// Used by ReleaseBuffer to release the pointer stored at BufferOffset.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void free(void* ptr);

    private static IPB_Session* Session(n_signPDF* self)
    {
        // The session pointer is stored at byte 32 of self.
        return *(IPB_Session**)((byte*)self + SessionOffset);
    }

    private static IPB_Arguments* Arguments(PBCallInfo* ci)
    {
        // Reads the first pointer-sized field of the call info as the argument list.
        return *(IPB_Arguments**)ci;
    }

    internal static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        string fileName = string.Concat(new System.Reflection.AssemblyName(args.Name).Name, ".dll");
        // CodeBase is a URI, so its path is unescaped to turn sequences like %20 back into spaces
        // before the directory is taken.
        string directory = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Path));
        string path = System.IO.Path.Combine(directory, fileName);
        if (System.IO.File.Exists(path))
        {
            return System.Reflection.Assembly.LoadFrom(path);
        }
        return null;
    }

    internal static void ThrowDigSignException(JNIEnv_* env, string msg)
    {
        ThrowJavaException(env, "lorriria_digsign/n_digsignexception", msg);
    }

    internal static void ThrowJavaException(JNIEnv_* env, string classPath, string msg)
    {
        // Both pointers start null, so the finally block can free them even if a conversion throws
        // first; FreeHGlobal ignores a zero pointer.
        sbyte* nativeMsg = null;
        sbyte* nativeClassPath = null;
        try
        {
            nativeClassPath = (sbyte*)Marshal.StringToHGlobalAnsi(classPath).ToPointer();
            nativeMsg = (sbyte*)Marshal.StringToHGlobalAnsi(msg).ToPointer();
            ThrowJavaException(env, nativeClassPath, nativeMsg);
        }
        finally
        {
            Marshal.FreeHGlobal((IntPtr)nativeMsg);
            Marshal.FreeHGlobal((IntPtr)nativeClassPath);
        }
    }

    /// <summary>
    /// Returns 0 without checking or setting anything on the call.
    /// </summary>
    internal static int NoOperation(n_signPDF* self)
    {
        return 0;
    }

    internal static int ReleaseBuffer(n_signPDF* self, PBCallInfo* ci)
    {
        int result = 0;
        if (validaPBCallInfo(ci, 0) != 0)
        {
            return -1;
        }
        try
        {
            // The buffer is freed only when non-null, then cleared and its length zeroed, so a
            // second call does not free it again. The return value is 1.
            void** buffer = (void**)((byte*)self + BufferOffset);
            if (*buffer != null)
            {
                free(*buffer);
            }
            *buffer = null;
            *(int*)((byte*)self + BufferLengthOffset) = 0;
            devolveInteiro(ci, 1);
        }
        catch (Exception ex)
        {
            result = GalriRix.DotNetFuncsGeral.throwsException2PB(Session(self), ex);
            devolveInteiro(ci, -1);
        }
        return result;
    }

    internal static int SetOptionFlag(n_signPDF* self, PBCallInfo* ci)
    {
        // Any nonzero argument stores 1 at OptionFlagOffset; the return value is 1.
        if (validaPBCallInfo(ci, 1) != 0)
        {
            return -1;
        }
        *((byte*)self + OptionFlagOffset) = (byte)(getBoolFromParam(Arguments(ci), 1) != 0 ? 1 : 0);
        devolveInteiro(ci, 1);
        return 0;
    }

    internal static int DeleteField(n_signPDF* self, PBCallInfo* ci)
    {
        int result = 0;
        if (validaPBCallInfo(ci, 3) != 0)
        {
            return -1;
        }
        // The three strings are read before the try block, so a failure while reading them is not
        // turned into a -1 return value.
        string fileNameIn = getStringFromParam(Session(self), Arguments(ci), 1);
        string fileNameOut = getStringFromParam(Session(self), Arguments(ci), 2);
        string fieldName = getStringFromParam(Session(self), Arguments(ci), 3);
        try
        {
            int ret = GalriRix.DotNetFuncs.deleteField(fileNameIn, fileNameOut, fieldName);
            // Whatever deleteField returns is passed through unchanged.
            devolveInteiro(ci, ret);
        }
        catch (Exception ex)
        {
            result = GalriRix.DotNetFuncsGeral.throwsException2PB(Session(self), ex);
            devolveInteiro(ci, -1);
        }
        return result;
    }

    internal static int SetExtraFlag(n_signPDF* self, PBCallInfo* ci)
    {
        // Normalizes the argument to 0 or 1 and stores it at ExtraFlagOffset, which GetExtraFlag
        // reads back.
        if (validaPBCallInfo(ci, 1) != 0)
        {
            return -1;
        }
        *((byte*)self + ExtraFlagOffset) = (byte)(getBoolFromParam(Arguments(ci), 1) != 0 ? 1 : 0);
        devolveInteiro(ci, 1);
        return 0;
    }

    internal static int GetExtraFlag(n_signPDF* self, PBCallInfo* ci)
    {
        if (validaPBCallInfo(ci, 0) != 0)
        {
            return -1;
        }
        devolveBoolean(ci, *((byte*)self + ExtraFlagOffset) != 0);
        return 0;
    }

    internal static int SetLongValue(n_signPDF* self, PBCallInfo* ci)
    {
        // Stores the argument as a four-byte int at LongValueOffset and returns 1.
        if (validaPBCallInfo(ci, 1) != 0)
        {
            return -1;
        }
        *(int*)((byte*)self + LongValueOffset) = getLongFromParam(Arguments(ci), 1);
        devolveInteiro(ci, 1);
        return 0;
    }

    internal static int GetLongValue(n_signPDF* self, PBCallInfo* ci)
    {
        if (validaPBCallInfo(ci, 0) != 0)
        {
            return -1;
        }
        // Returns the int stored by SetLongValue, or whatever the block held there before.
        devolveLong(ci, *(int*)((byte*)self + LongValueOffset));
        return 0;
    }
}
