/// <summary>
/// Names four color channels, red, green, blue and alpha, with underlying values 0 to 3 in that
/// order.
/// </summary>
public enum CrosshairColorChannel{
	RED,
	GREEN,
	BLUE,
	ALPHA
}
