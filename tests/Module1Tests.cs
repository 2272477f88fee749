/*
 * Drives the n_signPDFMethod entry points through a PowerBuilderHost, which invokes a method by
 * its constant with the given arguments. The host reports two results: the call status, 0 on
 * success and -1 on a wrong argument count, and the method's own value in ret. An error raised
 * inside a method is left as text in host.Exception while the status stays 0. Values set in one
 * call are read back through later calls on the same host.
 */
using System;
using GalriRix;
using Xunit;
using static n_signPDFMethod;

public unsafe class Module1Tests
{
    [Fact]
    public void FlagsAndLongValueRoundTrip()
    {
        using PowerBuilderHost host = new PowerBuilderHost();
        int ret;
        Assert.Equal(0, host.Call(NoOperation, out ret));
        Assert.Equal(0, host.Call(SetOptionFlag, out ret, true));
        // SetOptionFlag reports 1 in ret.
        Assert.Equal(1, ret);
        // The long value and the extra flag set here are read back below from the same host
        // object's state.
        Assert.Equal(0, host.Call(SetLongValue, out ret, 123456));
        Assert.Equal(0, host.Call(SetExtraFlag, out ret, true));
        host.Call(GetExtraFlag, out ret);
        Assert.Equal(1, ret);
        host.Call(GetLongValue, out ret);
        Assert.Equal(123456, ret);
        host.Call(SetExtraFlag, out ret, false);
        host.Call(GetExtraFlag, out ret);
        Assert.Equal(0, ret);
        // The extra flag's byte sits beside the option flag, which stays set.
        Assert.Equal(1, *((byte*)host.Object + 12));
    }

    [Fact]
    public void ReleaseBufferWithoutBuffer()
    {
        using PowerBuilderHost host = new PowerBuilderHost();
        Assert.Equal(0, host.Call(ReleaseBuffer, out int ret));
        // With no buffer held, ReleaseBuffer still reports 1 and raises nothing.
        Assert.Equal(1, ret);
        Assert.Null(host.Exception);
    }

    [Fact]
    public void WrongArgumentCountIsRejected()
    {
        using PowerBuilderHost host = new PowerBuilderHost();
        // Too many or too few arguments give status -1.
        Assert.Equal(-1, host.Call(ReleaseBuffer, out int ret, 1));
        Assert.Equal(-1, host.Call(DeleteField, out ret, "a.pdf", "b.pdf"));
        Assert.Equal(-1, host.Call(SetLongValue, out ret));
        Assert.Equal(-1, host.Call(GetLongValue, out ret, 1));
        // A rejected call leaves ret at int.MinValue, not at the stored 123456-style value.
        Assert.Equal(int.MinValue, ret);
    }

    [Fact]
    public void DeleteFieldRemovesTheField()
    {
        string withField = TestFiles.NewPath(), output = TestFiles.NewPath();
        DotNetFuncs.insertSignField(TestFiles.Pdf(), withField, null, "Campo1");
        using PowerBuilderHost host = new PowerBuilderHost();
        Assert.Equal(0, host.Call(DeleteField, out int ret, withField, output, "Campo1"));
        // Status 0, ret 1 and no exception text together mean the field was deleted.
        Assert.Equal(1, ret);
        Assert.Null(host.Exception);
        Assert.False(DotNetFuncs.hasField(output, "Campo1"));
    }

    [Fact]
    public void DeleteFieldOnMissingFileRaisesOnTheSession()
    {
        using PowerBuilderHost host = new PowerBuilderHost();
        string missing = TestFiles.NewPath();
        Assert.Equal(0, host.Call(DeleteField, out int ret, missing, TestFiles.NewPath(), "Campo1"));
        // A missing input still gives status 0. The failure shows as ret -1 and as an exception
        // message that names the path.
        Assert.Equal(-1, ret);
        Assert.Contains(missing, host.Exception);
    }
}
