/// <summary>
/// A queued touch: type 0 target, 1 piece, 2 promotion, 11 cancel, 12 confirm; player is 1-based.
/// </summary>
public class TouchEvent {
	public short touch;
	public short x;
	public short y;
	public short player;

	public TouchEvent(short touch, short x, short y, short player) {
		this.touch = touch;
		this.x = x;
		this.y = y;
		this.player = player;
	}
}
