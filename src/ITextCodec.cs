/// <summary>
/// Turns file and folder paths into entry names.
/// </summary>
internal interface ITextCodec
{
	string TransformFile(string name);

	string TransformDirectory(string name);
}
