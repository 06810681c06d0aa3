/// <summary>
/// Numbers eight product variants from 0 to 7; the first is the zero default.
/// </summary>
internal enum ProductKind
{
	Matrix = 0,
	MatrixSL = 1,
	MatrixCF = 2,
	WindowsPhone = 3,
	MonoDroid = 4,
	MonoTouch = 5,
	Studio = 6,
	WinRT = 7
}
