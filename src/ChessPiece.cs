using System.Collections.Generic;

/// <summary>
/// Holds one piece's state; move lists and values come from PieceDefs for its current type, so
/// changing modifiedType needs resetToDefault to take effect.
/// </summary>
public class ChessPiece {
	public short pieceID;
	public short baseType;		// this indexes into our array of definitions types
	/// <summary>
	/// Zero means "not modified", so type zero can never be used as a modified type.
	/// </summary>
	public short modifiedType; // if not zero, then this is the current type of this piece
	public short piecePlayer;  // original player this piece corresponds to
	public Coord piecePosition;
	public short pieceMoves;     // how many times has the piece moved in this game?
	public List<Target> targets;	// list of target objects associated with this piece
	public short pieceValue;
	public short aiPieceValue;
	public bool isLeaper;
	public bool canPromote;          // can we promote this piece?
	public short canUseCastle;
	public bool canUseChaos;
	public short canBeMovedBy;    // indicates by player bit who can legally move this piece. if no bits set, no one can move this piece
	/// <summary>
	/// The 15 assumes four players using bits 0 to 3.
	/// </summary>
	public short canAttack;       // player bits of viable targets for this piece. this is 15 - canBeMovedBy
	public short canBeAttackedBy; // player bits of players who can attack this piece. this is 15 - canBeMovedBy

    public List<Coord> oMoves;      // offensive move array for type of piece
	public List<Coord> gMoves;      // guarded move array for type of piece
	public List<Coord> aMoves;      // absolute-only move array for type of piece

	public ChessPiece() {
		pieceID = 0;
		baseType = 0;
		modifiedType = 0;
		piecePlayer = 0;
		piecePosition = new Coord(0, 0);
		pieceMoves = 0;

		targets = new List<Target>();
        
		pieceValue = 0;
		aiPieceValue = 0;
		isLeaper = false;
		canPromote = false;
		canUseCastle = 0;
		canUseChaos = false;
		canBeMovedBy = 0;
		canAttack = 0;
		canBeAttackedBy = 0;

        oMoves = new List<Coord>();
		gMoves = new List<Coord>();
		aMoves = new List<Coord>();
	}

	/// <summary>
	/// Player 2 gives canBeMovedBy 4 (binary 0100) and canAttack and canBeAttackedBy 11 (binary
	/// 1011), meaning every other player.
	/// </summary>
	public ChessPiece(short pieceCode, short player, Coord xyPos, short pID) {
		pieceID = pID;
		baseType = pieceCode;  
		modifiedType = 0;
		piecePlayer = player;
		// The position is copied so the caller's Coord can be reused without moving this piece.
		piecePosition = new Coord(xyPos.x, xyPos.y);
		pieceMoves = 0;
		
        targets = new List<Target>();
		
		canBeMovedBy = (short) (1 << player);
		canAttack = (short) (15 - canBeMovedBy);
		canBeAttackedBy = (short) (15 - canBeMovedBy);
		
		resetToDefault();
	}

	/// <summary>
	/// Reloads values and move lists for the current type. If no definition is found, the old
	/// values and lists are kept unchanged.
	/// </summary>
	public void resetToDefault()
    {
		PieceDef tmpPiece;
		short useWhichType;

		if (modifiedType != 0) {
			useWhichType = modifiedType;
		} else {
			useWhichType = baseType;
		}

		tmpPiece = PieceDefs.Instance.getPieceDef(useWhichType);
		if (tmpPiece != null) {
			pieceValue = tmpPiece.pointValue;
			aiPieceValue = tmpPiece.aiPointValue;
			isLeaper = tmpPiece.isLeaper;
			canPromote = tmpPiece.canPromote;
			canUseCastle = tmpPiece.canUseCastle;
			canUseChaos = tmpPiece.canUseChaos;
			// Copies are made so changes to this piece's lists never touch the shared definition
			// arrays.
			oMoves = new List<Coord>(PieceDefs.Instance.arrayTypeForPiece(0, useWhichType));
			gMoves = new List<Coord>(PieceDefs.Instance.arrayTypeForPiece(1, useWhichType));
			aMoves = new List<Coord>(PieceDefs.Instance.arrayTypeForPiece(2, useWhichType));
		} 
	}

	public void incPieceMoves()
    {
		pieceMoves++;
	}

	public short getPieceType()
    {
		if (modifiedType != 0) {
            return modifiedType;
		} else {
            return baseType;
        }
	}

	/// <summary>
	/// Tests this player's bit; players are numbered 0 to 3.
	/// </summary>
	public bool canBeMovedByPlayer(short thePlayer)
    {
		if ((((1 << thePlayer) & canBeMovedBy) != 0)) {
			return true;
		} else {
			return false;
		}
	}
	
	public bool canAttackPlayer(short thePlayer)
    {
		if ((((1 << thePlayer) & canAttack) != 0)) {
			return true;
		} else {
			return false;
		}
	}

	public bool canBeAttackedByPlayer(short thePlayer)
    {
		if ((((1 << thePlayer) & canBeAttackedBy) != 0)) {
			return true;
		} else {
			return false;
		}
	}
}
