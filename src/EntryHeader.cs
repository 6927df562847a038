using System;
using ICSharpCode.SharpZipLib.Tar;

/// <summary>
/// Tar header block (the package's TarHeader) under the names the archive code calls.
/// </summary>
internal sealed class EntryHeader : TarHeader
{
	public void cju(byte[] header) => this.ParseBuffer(header);

	public string cip() => this.Name;

	public void ciq(string value) => this.Name = value;

	public void cit(int value) => this.Mode = value;

	public int ciu() => this.UserId;

	public void civ(int value) => this.UserId = value;

	public int ciw() => this.GroupId;

	public void cix(int value) => this.GroupId = value;

	public long ciy() => this.Size;

	public void ciz(long value) => this.Size = value;

	public DateTime cja() => this.ModTime;

	public void cjb(DateTime value) => this.ModTime = value;

	public byte cje() => this.TypeFlag;

	public void cjf(byte value) => this.TypeFlag = value;

	public void cjh(string value) => this.LinkName = value;

	public string cjm() => this.UserName;

	public void cjn(string value) => this.UserName = value;

	public string cjo() => this.GroupName;

	public void cjp(string value) => this.GroupName = value;

	public void cjr(int value) => this.DevMajor = value;

	public void cjt(int value) => this.DevMinor = value;

	public void cjv(byte[] block) => this.WriteHeader(block);

	public static int ckd(string name, byte[] buffer, int offset, int length) => GetNameBytes(name, buffer, offset, length);
}
