/// <summary>
/// Mutable pair of short grid coordinates, defaulting to zero.
/// </summary>
public class Coord {
	public short x;
	public short y;

	public Coord() {
		x = 0;
		y = 0;
	}	

	public Coord(short a,short b) {
		x = a;
		y = b;
	}
}
