using System;
using System.Runtime.InteropServices;
using Xunit;

public class NativeMemoryTests
{
    [StructLayout(LayoutKind.Sequential)]
    private struct Sample
    {
        public int Number;
        public IntPtr Name;
    }

    private sealed class Block : NativeBuffer
    {
        public int Disposals;

        public Block() : base(16) { }

        public Block(IntPtr handle, Action<IntPtr> disposer) : base(1) { }

        protected override void Dispose(bool disposing)
        {
            Disposals++;
            base.Dispose(disposing);
        }
    }

    [Fact]
    public void FieldsOfANativeStructAreReadByName()
    {
        IntPtr name = Marshal.StringToHGlobalAnsi("abc");
        IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Sample)));
        try
        {
            Marshal.StructureToPtr(new Sample { Number = 42, Name = name }, pointer, false);

            Assert.Equal(42, pointer.ReadField<Sample, int>("Number"));
            Assert.Equal("abc", pointer.ReadStringField<Sample>("Name"));
            Assert.Equal(name, pointer.ReadStruct<Sample>().Name);
            Assert.Throws<ArgumentException>(() => pointer.GetFieldPointer<Sample>("Missing"));
        }
        finally
        {
            Marshal.FreeHGlobal(pointer);
            Marshal.FreeHGlobal(name);
        }
    }

    [Fact]
    public void UnmanagedStringCopiesTextOutAndBack()
    {
        using (var text = new UnmanagedString("caf\u00e9"))
            Assert.Equal("caf\u00e9", text.ToString());

        Assert.Null(new UnmanagedString(null).ToString());
    }

    [Fact]
    public void ADisposedUnmanagedStringHoldsNothingAndDisposesAgainSafely()
    {
        var text = new UnmanagedString("abc");
        text.Dispose();

        Assert.Null(text.ToString());
        text.Dispose();
    }

    [Fact]
    public void NativeBufferOwnsItsBlockAndFreesItOnce()
    {
        var block = new Block();
        Assert.False(block.IsNull());
        Assert.True(block.HasFreeAction());

        block.Dispose();
        block.Dispose();

        Assert.Equal(1, block.Disposals);
    }

    [Fact]
    public void WrapHandleKeepsOneWrapperPerHandle()
    {
        IntPtr handle = new IntPtr(0x1234);

        Block first = NativeBuffer.WrapHandle<Block>(handle);

        Assert.Same(first, NativeBuffer.WrapHandle<Block>(handle));
        Assert.Null(NativeBuffer.WrapHandle<Block>(IntPtr.Zero));
        first.Dispose();
    }
}
