/// <summary>
/// Marks a holder of binary data.
/// </summary>
internal interface IBinaryStream
{
}
