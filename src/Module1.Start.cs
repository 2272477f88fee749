using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native object n_signPDF. Its fields are reached only through the byte offsets in Module1.
/// </summary>
internal struct n_signPDF
{
}

/// <summary>
/// The method ids of n_signPDF, in the order it declares its methods.
/// </summary>
internal enum n_signPDFMethod
{
    NoOperation, ReleaseBuffer, SetOptionFlag, DeleteField, SetExtraFlag, GetExtraFlag, SetLongValue, GetLongValue
}

static internal unsafe partial class Module1
{
    static Module1()
    {
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }

    /// <summary>
    /// What PowerBuilder calls to create the object: zeroed native memory up to and including the
    /// session pointer at byte 32, which the handlers use to report errors.
    /// </summary>
    internal static n_signPDF* Create(IPB_Session* session)
    {
        byte* self = (byte*)NativeMemory.AllocZeroed((nuint)(SessionOffset + sizeof(IPB_Session*)));
        *(IPB_Session**)(self + SessionOffset) = session;
        return (n_signPDF*)self;
    }

    internal static void Destroy(n_signPDF* self)
    {
        NativeMemory.Free(self);
    }

    /// <summary>
    /// Dispatches PowerBuilder's method id to its handler.
    /// </summary>
    internal static int Invoke(n_signPDF* self, n_signPDFMethod methodId, PBCallInfo* ci)
    {
        switch (methodId)
        {
            case n_signPDFMethod.NoOperation: return NoOperation(self);
            case n_signPDFMethod.ReleaseBuffer: return ReleaseBuffer(self, ci);
            case n_signPDFMethod.SetOptionFlag: return SetOptionFlag(self, ci);
            case n_signPDFMethod.DeleteField: return DeleteField(self, ci);
            case n_signPDFMethod.SetExtraFlag: return SetExtraFlag(self, ci);
            case n_signPDFMethod.GetExtraFlag: return GetExtraFlag(self, ci);
            case n_signPDFMethod.SetLongValue: return SetLongValue(self, ci);
            case n_signPDFMethod.GetLongValue: return GetLongValue(self, ci);
            default: return -1;
        }
    }
}
