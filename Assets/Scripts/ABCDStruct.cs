/// <summary>
/// Value type holding four unsigned 32-bit fields, public and mutable, with no behavior.
/// </summary>
internal struct ABCDStruct
{
	public uint A;
	public uint B;
	public uint C;
	public uint D;
}
