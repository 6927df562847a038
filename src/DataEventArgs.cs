/*
 * Event arguments carrying a fixed text value and an optional byte array; SetData can replace the
 * array after construction.
 */
using System;

internal sealed class DataEventArgs : EventArgs
{
    private string text;
    private byte[] data;
    public DataEventArgs(string text)
    {
        this.text = text;
    }
    public DataEventArgs(string text, byte[] data)
    {
        this.text = text;
        this.data = data;
    }
    public string GetText()
    {
        return this.text;
    }
    public byte[] GetData()
    {
        return this.data;
    }
    public void SetData(byte[] data)
    {
        this.data = data;
    }
}
