/// <summary>
/// Turns file and folder paths into entry names.
/// </summary>
internal interface ITextCodec
{
	string Encode(string name);

	string Decode(string name);
}
