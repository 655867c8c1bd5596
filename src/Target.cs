/// <summary>
/// One square a piece can reach: tType 0 moves onto an empty square, 1 captures tPieceID. oPos is
/// the square the move starts from (a castle nook or chaos cell), tAttr the move effect.
/// </summary>
public class Target {
	public Coord tPos;
	public Coord oPos;
	public short tType;
	public short tPieceID;
	public short tAttr;

	public Target() {
		tPos = new Coord(0, 0);
		oPos = new Coord(0, 0);
	}
}
