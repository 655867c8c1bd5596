using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sealed, with a private constructor, so the static instance is the only engine and every caller
/// shares its board arrays, flags and events.
/// </summary>
public sealed class ChessEngine
{
    /// <summary>
    /// Created when the type is initialised, before the first read of Instance.
    /// </summary>
    private static readonly ChessEngine instance = new ChessEngine();
    
    /// <summary>
    /// Every piece known to the engine, keyed by piece ID. A piece whose position has a negative x
    /// is off the board; rebuildBoardArrays, targeting and the check tests all skip it.
    /// </summary>
    public Dictionary<Int16,ChessPiece> thePieces = new Dictionary<Int16, ChessPiece>();

    private Int16 kingInCheckIdx;
    private Int16 currentPlayer;

    /// <summary>
    /// Counts path tests made by checkMoveForValid and checkMoveForAttack; aiMakeMove resets it to
    /// zero at the start of each search.
    /// </summary>
    private Int32 numIterations;
    /// <summary>
    /// Counts kingIsInCheck calls, whatever their result, since the last startAIEngine.
    /// </summary>
    private Int64 targetIterations;
    private Int64 targetTotTime;

    /// <summary>
    /// A value of 0 selects the standard rules in updatePieceTargets. Any other value lets every
    /// piece target every other cell, with no path, castle or check test.
    /// </summary>
    public Int16 movementType;

#region UpdateTargeting_Vars	
    
    /// <summary>
    /// Cell of each player's type-1 piece, indexed by player 0–3. rebuildBoardArrays sets it to
    /// (-1,-1) for a player with no such piece on the board, and the move simulations keep it in
    /// step while a type-1 piece is moved.
    /// </summary>
    private Coord[] kingPos = new Coord[4];
    private Coord[] tempKingPos = new Coord[4];

    /// <summary>
    /// Template that the constructor fills with -1. Block-copying it over the four live arrays
    /// empties every cell.
    /// </summary>
    private Int16[,] aInit = new Int16[14,14];
    /// <summary>
    /// The live per-cell arrays are indexed [x,y] and read through inCoordTransform by the path and
    /// check tests. aCanAttack holds one bit per player (1 &lt;&lt; player), which
    /// checkMoveForAttack tests against the attacker's owner.
    /// </summary>
    private Int16[,] aPlayer = new Int16[14,14];
    private Int16[,] aPieceType = new Int16[14,14];
    private Int16[,] aPieceID = new Int16[14,14];
    private Int16[,] aCanAttack = new Int16[14,14];

    /// <summary>
    /// Single-level snapshot written by storeTempBoardArrays and read back by
    /// restoreTempBoardArrays; a second store before the restore overwrites it.
    /// </summary>
    private Int16[,] aTempPlayer = new Int16[14,14];
    private Int16[,] aTempPieceType = new Int16[14,14];
    private Int16[,] aTempPieceID = new Int16[14,14];
    private Int16[,] aTempCanAttack = new Int16[14,14];
#endregion

#region Checkmate_Vars

    /// <summary>
    /// Player handled by the current checkmate pass. It starts at -1 so that the first increment
    /// gives player 0.
    /// </summary>
    private Int16 cmtIndex = -1;

    private Boolean firstCheckPass;

    /// <summary>
    /// Player whose pieces updateTargeting considers and whose rotation testKingInCheckFrom
    /// applies. kingIsInCheck and aiMakeMove change it for a while and then set it back; the
    /// checkmate passes leave it at the last living player they tested.
    /// </summary>
    public Int16 activePlayer;

    private Boolean checkmateDetected;

    /// <summary>
    /// Candidate-attacker flags indexed by piece ID, valid for IDs 0–199. kingIsInCheck clears them
    /// on each call by copying the all-false checkPieceReset array.
    /// </summary>
    private Boolean[] checkPiece = new Boolean[200];
    private Boolean[] checkPieceReset = new Boolean[200];

    private Boolean[] stillAlive = new Boolean[4];

    /// <summary>
    /// Indexed [king owner, attacking player]. The checkmate passes set it when any target of the
    /// attacker lands on that king's cell.
    /// </summary>
    private Boolean[,] testKingInCheck = new Boolean[4,4];
    /// <summary>
    /// The temp arrays hold the check state and the credited player (-1 for none) while a checkmate
    /// run is built; checkmateUpdateComplete copies them into kingInCheck and kingInCheckBy.
    /// </summary>
    private Boolean[] tempKingInCheck = new Boolean[4];
    private Boolean[] kingInCheck = new Boolean[4];
    private Int16[] tempKingInCheckBy = new Int16[4];
    private Int16[] kingInCheckBy = new Int16[4];

    /// <summary>
    /// Per player: -1 normally, 9 while a pass finds that player has no moves, then either the
    /// index of the player credited with the check or -1 again when that player is not in check.
    /// </summary>
    private Int16[] cmPlayer = new Int16[4];
#endregion

#region Check_Vars

    private Int16[] playerKingInCheck = new Int16[20];
    private Int16[] playerKingInCheckBy = new Int16[20];
#endregion

    /// <summary>
    /// Sum of the target counts from the last updateTargeting; the checkmate pass reads a zero here
    /// as "no moves".
    /// </summary>
    public Int16 totalTargets;

#region AIEngine_Vars
    
    /// <summary>
    /// While true, aiMakeMove skips the remaining pieces and targets and reports the best move
    /// found so far.
    /// </summary>
    private Boolean aiInterrupt;
    
    /// <summary>
    /// Search depth. At 1 only the capture is scored; above 1 opponent replies are scored too;
    /// above 2 our own threats after each reply are added.
    /// </summary>
    private Int16 aiLevel;
	
    /// <summary>
    /// The piece the AI last moved for each player and the cell it left, used to avoid choosing a
    /// move straight back to that cell.
    /// </summary>
    private Int16[] aiLastMovePiece = new Int16[4];
    private Coord[] aiLastMoveFrom = new Coord[4];
    
    /// <summary>
    /// The best move found so far: piece ID, destination, the target's origin cell as the first
    /// waypoint, and the target's attribute.
    /// </summary>
    private Int16 aiMovePieceID;
    private Coord aiMoveToPos;
    private Coord aiWaypoint1;
    private Coord aiWaypoint2;
    private Int16 aiMoveAttr;

	
    /// <summary>
    /// Two more snapshot levels, used only by aiMakeMove. They are kept apart from aTemp* because
    /// moveIsCheckFree and the attack simulation overwrite that snapshot for every move they test.
    /// The first level guards each own piece; the second guards each opponent piece.
    /// </summary>
    private Coord[] aiTempKingPos = new Coord[4];
    private Coord[] aiTempKingPos2 = new Coord[4];

    private Int16[,] aiTempPlayer = new Int16[14,14];
    private Int16[,] aiTempPieceType = new Int16[14,14];
    private Int16[,] aiTempPieceID = new Int16[14,14];
    private Int16[,] aiTempCanAttack = new Int16[14,14];
    
    private Int16[,] aiTempPlayer2 = new Int16[14,14];
    private Int16[,] aiTempPieceType2 = new Int16[14,14];
    private Int16[,] aiTempPieceID2 = new Int16[14,14];
    private Int16[,] aiTempCanAttack2 = new Int16[14,14];
#endregion

#region Timeout_Vars
    /// <summary>
    /// Random fallback move written by setTimeoutTarget: the piece ID and a copy of one of its
    /// targets.
    /// </summary>
    public Int16 timeoutPID = 0;
    public Target timeoutTarget = new Target();
#endregion
	
    private ChessEngine()
    {		
        Debug.Log ("Initializing Chess Engine");

        thePieces = new Dictionary<Int16, ChessPiece>();
		
        // Fill the clearing template with -1 so that copying it empties all four board arrays.
        for (Int16 i=0; i<14; i++)
        {
            for (Int16 j=0; j<14; j++)
            {
                aInit[i,j] = -1;
            }
        }

        for (Int16 i=0; i<200; i++)
        {
            checkPieceReset[i] = false;
        }

    }

    public static ChessEngine Instance
    {
        get{ return instance; }
    }

    /// <summary>
    /// Clears the mate results and the AI move history for all four players; the pieces and board
    /// arrays are left as they are.
    /// </summary>
    public void initEngine()
    {
        for (Int16 i=0; i<4; i++)
        {
            cmPlayer[i] = -1;
            aiLastMovePiece[i] = 0;
            aiLastMoveFrom[i] = new Coord(-1,-1);
        }
    }

    /// <summary>
    /// Drops every piece. The board arrays keep the old layout until rebuildBoardArrays runs again.
    /// </summary>
    public void resetBoard()
    {
        thePieces = new Dictionary<Int16, ChessPiece>();
    }
	
    public void addPiece(Int16 pieceCode, Int16 player, Coord xyPos, Int16 pieceID)
    {
        ChessPiece aPiece = new ChessPiece(pieceCode, player, xyPos, pieceID);
        // The indexer assignment means a second piece added with the same ID replaces the first.
        thePieces[pieceID] = aPiece;
    }
	
    /// <summary>
    /// Sets both the committed and the temp flags, so a later checkmate run compares its findings
    /// against this state.
    /// </summary>
    public void setKingInCheck(Boolean k0, Boolean k1, Boolean k2, Boolean k3)
    {
        kingInCheck[0] = k0;
        kingInCheck[1] = k1;
        kingInCheck[2] = k2;
        kingInCheck[3] = k3;

        tempKingInCheck[0] = k0;
        tempKingInCheck[1] = k1;
        tempKingInCheck[2] = k2;
        tempKingInCheck[3] = k3;
    }

    /// <summary>
    /// Sets both the committed and the temp credited players; -1 is the value the engine itself
    /// uses for "not in check".
    /// </summary>
    public void setKingInCheckBy(Int16 k0, Int16 k1, Int16 k2, Int16 k3)
    {
        kingInCheckBy[0] = k0;
        kingInCheckBy[1] = k1;
        kingInCheckBy[2] = k2;
        kingInCheckBy[3] = k3;
		
        tempKingInCheckBy[0] = k0;
        tempKingInCheckBy[1] = k1;
        tempKingInCheckBy[2] = k2;
        tempKingInCheckBy[3] = k3;
    }
	
    /// <summary>
    /// Indexes the array directly, so player must be in 0–3.
    /// </summary>
    public Boolean getKingInCheckForPlayer(Int16 player)
    {
        return kingInCheck[player];
    }

    public Int16 getKingInCheckByForPlayer(Int16 player)
    {
        return kingInCheckBy[player];
    }
	
    public void setCMPlayer(Int16 val, Int16 player)
    {
        cmPlayer[player] = val;
    }
	
    public Int16 getCMPlayer(Int16 player)
    {
        return cmPlayer[player];
    }

    /// <summary>
    /// IDs of zero or less give 0, which is what idForPieceAtPosition returns for an empty cell, so
    /// its result can be passed straight in.
    /// </summary>
    public Int16 typeForPiece(Int16 pID)
    {
        if (pID > 0) 
        { 
            return thePieces[pID].getPieceType(); 
        }
        return 0;
    }
	
    /// <summary>
    /// Like the other lookups below, this uses the dictionary indexer, which throws
    /// KeyNotFoundException for an ID not in thePieces.
    /// </summary>
    public Int16 playerForPiece(Int16 pID)
    {
        return thePieces[pID].piecePlayer;
    }

    public Coord positionForPiece(Int16 pID)
    {
        return thePieces[pID].piecePosition;
    }

    public Int16 numTargetsForPiece(Int16 pID)
    {
        return (Int16)thePieces[pID].targets.Count;
    }
	
    public Boolean pieceisLeaper(Int16 pID)
    {
        return thePieces[pID].isLeaper;
    }

    public Int16 pieceCanAttack(Int16 pID)
    {
        return thePieces[pID].canAttack;
    }
	
    public Boolean pieceCanPromote(Int16 pID)
    {
        return thePieces[pID].canPromote;
    }
	
    public Int16 valueForPiece(Int16 pID)
    {
        return thePieces[pID].pieceValue;
    }
	
    /// <summary>
    /// Reads the point value from the shared piece definitions by type code, independent of any
    /// piece on the board.
    /// </summary>
    public Int16 valueForPieceOfType(Int16 pieceCode)
    {
        return PieceDefs.Instance.getPieceDef(pieceCode).pointValue;
    }

    public Int16 aiValueForPiece(Int16 pID)
    {
        return thePieces[pID].aiPieceValue;
    }

    public List<Target> targetingListForPiece(Int16 pID)
    {
        return thePieces[pID].targets;
    }
	
    public Coord kingPosForPlayer(Int16 player)
    {
        return kingPos[player];
    }

    /// <summary>
    /// Reads aPieceID at the cell exactly as given, without inCoordTransform. It returns 0 both for
    /// an empty cell and for negative coordinates.
    /// </summary>
    public Int16 idForPieceAtPosition(Coord pos)
    {
        if (pos.x >= 0 && pos.y >= 0)
        {
            if (aPieceID[pos.x,pos.y] != -1)
                return aPieceID[pos.x,pos.y];
            else
                return 0;
        }
        else
            return 0;
    }

    /// <summary>
    /// Changes only the piece record; the board arrays reflect the move at the next
    /// rebuildBoardArrays.
    /// </summary>
    public void movePieceOfIDToPosition(Int16 pID, Coord newPos)
    {
        thePieces[pID].piecePosition = new Coord(newPos.x,newPos.y);
    }
	
    public void incMovesForPiece(Int16 pID)
    {
        thePieces[pID].incPieceMoves();
    }
	
    /// <summary>
    /// Sets the base type and then calls resetToDefault on the piece.
    /// </summary>
    public void changePieceToPieceOfType(Int16 pID, Int16 pieceCode)
    {
        thePieces[pID].baseType = pieceCode;
        thePieces[pID].resetToDefault();
    }
	
    // Rebuild the backing data for board targeting and ai calculations
    public void rebuildBoardArrays()
    {
        // Buffer.BlockCopy counts bytes, so 196 cells of two bytes each give 392 bytes. Copying
        // aInit sets every cell to -1 before the pieces are placed.
        Buffer.BlockCopy(aInit, 0, aPlayer, 0, aInit.Length*2); // 2 == sizeof(Int16)
        Buffer.BlockCopy(aInit, 0, aPieceType, 0, aInit.Length*2);
        Buffer.BlockCopy(aInit, 0, aPieceID, 0, aInit.Length*2);
        Buffer.BlockCopy(aInit, 0, aCanAttack, 0, aInit.Length*2);
			
        // Reset first, so a player with no type-1 piece on the board ends with (-1,-1).
        kingPos[0] = new Coord(-1,-1);
        kingPos[1] = new Coord(-1,-1);
        kingPos[2] = new Coord(-1,-1);
        kingPos[3] = new Coord(-1,-1);
		
        Coord aPos;
        foreach (var thePiece in thePieces)
        {
            aPos = positionForPiece(thePiece.Key);
            // Pieces with a negative x are off the board and leave their cells empty.
            if (aPos.x >= 0) 
            {
                aPlayer[aPos.x,aPos.y] = playerForPiece(thePiece.Key);
                aPieceType[aPos.x,aPos.y] = typeForPiece(thePiece.Key);
                aPieceID[aPos.x,aPos.y] = thePiece.Key;
                aCanAttack[aPos.x,aPos.y] = pieceCanAttack(thePiece.Key);

                // Type 1 is the piece that kingPos tracks; if a player has several, the last one
                // enumerated wins.
                if (aPieceType[aPos.x,aPos.y] == 1)
                    kingPos[aPlayer[aPos.x,aPos.y]] = aPos;
            }
        }
    }

    /// <summary>
    /// There is only one snapshot level. moveIsCheckFree and the attack simulations in
    /// updatePieceTargets each store and restore it, so a caller that needs an outer snapshot must
    /// use its own arrays, as aiMakeMove does.
    /// </summary>
    public void storeTempBoardArrays()
    {
        Buffer.BlockCopy(aPlayer, 0, aTempPlayer, 0, aPlayer.Length*2); // 2 == sizeof(Int16)
        Buffer.BlockCopy(aPieceType, 0, aTempPieceType, 0, aPieceType.Length*2);
        Buffer.BlockCopy(aPieceID, 0, aTempPieceID, 0, aPieceID.Length*2);
        Buffer.BlockCopy(aCanAttack, 0, aTempCanAttack, 0, aCanAttack.Length*2);

        tempKingPos[0] = kingPos[0];
        tempKingPos[1] = kingPos[1];
        tempKingPos[2] = kingPos[2];
        tempKingPos[3] = kingPos[3];
    }

    /// <summary>
    /// Puts back the arrays and king cells saved by the last storeTempBoardArrays.
    /// </summary>
    public void restoreTempBoardArrays()
    {
        Buffer.BlockCopy(aTempPlayer, 0, aPlayer, 0, aTempPlayer.Length*2); // 2 == sizeof(Int16)
        Buffer.BlockCopy(aTempPieceType, 0, aPieceType, 0, aTempPieceType.Length*2);
        Buffer.BlockCopy(aTempPieceID, 0, aPieceID, 0, aTempPieceID.Length*2);
        Buffer.BlockCopy(aTempCanAttack, 0, aCanAttack, 0, aTempCanAttack.Length*2);

        kingPos[0] = tempKingPos[0];
        kingPos[1] = tempKingPos[1];
        kingPos[2] = tempKingPos[2];
        kingPos[3] = tempKingPos[3];
    }

    /// <summary>
    /// Runs targeting synchronously on the caller's thread, and CETargetComplete fires with
    /// theState before this returns.
    /// </summary>
    public void startTargetingUpdate (Int16 theState)
    {
        updateTargetingBG(theState);
    } 

    public delegate void ChessEngineTargetEventHandler (Int16 theState);
    public event ChessEngineTargetEventHandler CETargetComplete;

    /// <summary>
    /// Rebuilds the arrays first, because updatePieceTargets reads them and kingPos. Pieces that
    /// are off the board or not movable by activePlayer get empty target lists, so no stale targets
    /// survive the run.
    /// </summary>
    public void updateTargeting()
    {
        totalTargets = 0;
			
        Int16 tTargets = 0;
			
        rebuildBoardArrays();
			
        foreach (var thePiece in thePieces)
        {
            var aPiece = thePiece.Value;
				
            if (aPiece.piecePosition.x >= 0) 
            {
                if (aPiece.canBeMovedByPlayer(activePlayer))
                {
                    updatePieceTargets(aPiece);
                    // The running total is an Int16, summed over every piece updated for
                    // activePlayer.
                    tTargets += (Int16)aPiece.targets.Count;
                }
                else
                {
                    aPiece.targets.Clear();
                }
            }
            else
            {
                aPiece.targets.Clear();
            }
        }
			
        totalTargets = tTargets;
    }

    public void updateTargetingBG(Int16 theState)
    {
        updateTargeting();
        targetingComplete(theState);
    }
	
    /// <summary>
    /// theState is passed through unchanged, so handlers can tell which caller asked for targeting.
    /// </summary>
    public void targetingComplete(Int16 theState) 
    {
        if (CETargetComplete != null)
        {
            CETargetComplete(theState);
        }
    } 

    /// <summary>
    /// Picks one piece uniformly at random among those with targets, then a random target of that
    /// piece, using the lists left by the last targeting run. It expects at least one piece to have
    /// targets.
    /// </summary>
    public void setTimeoutTarget() 
    {
        Int16 movablePiecesCount = 0;
        foreach (var thePiece in thePieces)
        {
            if (numTargetsForPiece(thePiece.Key) != 0) 
                movablePiecesCount++;
        }
			
        System.Random rnd = new System.Random();
        // Next(1, count+1) returns a value from 1 to count. With 3 movable pieces rPIndex is 1, 2
        // or 3, which matches the 1-based mPCount in the second loop.
        Int16 rPIndex = (Int16)rnd.Next(1,movablePiecesCount+1);
			
        Int16 mPCount = 0;
        Int16 mPID = 0;
			
        // Both loops enumerate the same unchanged dictionary in the same order, so the nth counted
        // piece is the same piece in each.
        foreach (var thePiece in thePieces)
        {
            if (numTargetsForPiece(thePiece.Key) != 0)
            {
                mPCount++;
                if (mPCount == rPIndex) {
                    mPID = thePiece.Key;
                }
            }
        }
			
        // Next(n) returns a value from 0 to n-1, a valid index into the chosen piece's target
        // list.
        rPIndex = (Int16)rnd.Next(targetingListForPiece(mPID).Count);
			
        Target aTarget = targetingListForPiece(mPID)[rPIndex];
			
        timeoutPID = mPID;
        timeoutTarget.tPieceID = aTarget.tPieceID;
        // Copied into a new Coord, so later changes to the piece's target list leave the timeout
        // target as it is.
        timeoutTarget.tPos = new Coord(aTarget.tPos.x, aTarget.tPos.y);
        timeoutTarget.tType = aTarget.tType;
    }

    /// <summary>
    /// Entry point of the checkmate check. It stores which players are alive and the player whose
    /// index starts the credit search, clears the temp results and the threat matrix, and then runs
    /// all four passes before returning.
    /// </summary>
    public void startCheckmateUpdate(Boolean sa0, Boolean sa1, Boolean sa2, Boolean sa3, Int16 cPlayer)
    {
        stillAlive[0] = sa0;
        stillAlive[1] = sa1;
        stillAlive[2] = sa2;
        stillAlive[3] = sa3;

        currentPlayer = cPlayer;

        cmtIndex = -1;
        firstCheckPass = true;
        checkmateDetected = false;
        kingInCheckIdx = 0;

        tempKingInCheck[0] = false;
        tempKingInCheck[1] = false;
        tempKingInCheck[2] = false;
        tempKingInCheck[3] = false;
        
        tempKingInCheckBy[0] = -1;
        tempKingInCheckBy[1] = -1;
        tempKingInCheckBy[2] = -1;
        tempKingInCheckBy[3] = -1;

        for (Int16 i = 0; i < 4; i++)
        {
            for (Int16 j = 0; j < 4; j++)
            {
                testKingInCheck[i,j] = false;
            }
        }

        checkmateUpdatePass();
    }

    /// <summary>
    /// Handles one player per call: cmtIndex goes 0, 1, 2, 3, and checkmateUpdatePassEnd calls back
    /// here until player 3 is done. Eliminated players are skipped, but they still move the index
    /// on.
    /// </summary>
    public void checkmateUpdatePass()
    {
        cmtIndex++;

        if (stillAlive[cmtIndex])
        {
            totalTargets = 0;

            // updateTargeting reads activePlayer, so it is set to the player under test first and
            // left there afterwards.
            activePlayer = cmtIndex;
				
            updateTargeting();
				
            if (totalTargets == 0) 
                cmPlayer[cmtIndex] = 9; // no moves available

            foreach (var thePiece in thePieces)
            {
                var aPiece = thePiece.Value;
                // Only on-board pieces owned by this player count. Any target landing on another
                // king's cell marks that king as threatened by this player.
                if (aPiece.piecePosition.x >= 0 && aPiece.piecePlayer == activePlayer)
                {
                    foreach (var aTarget in aPiece.targets)
                    {
                        for (Int16 i = 0; i < 4; i++)
                        {
                            if (i != activePlayer && aTarget.tPos.x == kingPos[i].x && aTarget.tPos.y == kingPos[i].y)
                            {
                                testKingInCheck[i,cmtIndex] = true;
                            }
                        }
                    }
                }
            }
        }
        checkmateUpdatePassEnd();
    }

    /// <summary>
    /// Recursion depth is fixed: four passes, then one call to checkmateUpdateFinished.
    /// </summary>
    public void checkmateUpdatePassEnd()
    {
        if (cmtIndex == 3)
            checkmateUpdateFinished();
        else
            checkmateUpdatePass();
    }

    public delegate void ChessEngineCheckmateEventHandler ();
    public event ChessEngineCheckmateEventHandler CECheckmateComplete;

    /// <summary>
    /// For each king with at least one threatening player, chooses who is credited. The previous
    /// checker is kept if it still threatens; otherwise the credit goes to the first threatening
    /// player found counting up from currentPlayer and wrapping past 3. A player flagged 9 for
    /// having no moves is then credited to that checker.
    /// </summary>
    public void checkmateUpdateFinished()
    {

        for (Int16 i = 0; i < 4; i++)
        {
            Boolean cmDetected = false;
            Int16 j = currentPlayer;

            if (testKingInCheck[i,0] || testKingInCheck[i,1] || testKingInCheck[i,2] || testKingInCheck[i,3])
            {
                // kingInCheck is tested first, so kingInCheckBy is used as an index only when a
                // check is already recorded.
                if (kingInCheck[i] && testKingInCheck[i,kingInCheckBy[i]])
                {
                    tempKingInCheck[i] = true;
                    tempKingInCheckBy[i] = kingInCheckBy[i];						
                    if (cmPlayer[i] == 9) 
                        cmPlayer[i] = kingInCheckBy[i];
                    cmDetected = true;
                }
					
                if (!cmDetected)
                {
                    // Example: with currentPlayer 2 and threats from players 0 and 3, j checks 2
                    // and then 3, and credits player 3. The loop also stops after a full round
                    // that ends back at currentPlayer.
                    while (!cmDetected)
                    {
                        if (testKingInCheck[i,j])
                        {
                            tempKingInCheck[i] = true;
                            tempKingInCheckBy[i] = j;
                            if (cmPlayer[i] == 9) 
                                cmPlayer[i] = j;
                            cmDetected = true;
                        }
                        else 
                        {
                            j++;
                            if (j>3)
                                j = 0;
                            if (j == currentPlayer)
                                cmDetected = true;
                        }
                    }
                }
            }
            else
            {
                tempKingInCheck[i]= false;
                tempKingInCheckBy[i] = -1;
                if (cmPlayer[i] == 9)
                    cmPlayer[i] = -1; // no moves and not in check: no one delivered the mate
            }
        }
        checkmateUpdateComplete();
    }
	
    public delegate void ChessEngineInCheckEventHandler (Boolean newState, Coord pos, Int16 player, Int16 newBy, Boolean fromState, Int16 oldBy);
    public event ChessEngineInCheckEventHandler CEInCheckChange;
	
    /// <summary>
    /// Raises CEInCheckChange only when the credited player changes, passing the new state and the
    /// previous one; a king still checked by the same player raises nothing. The temp values then
    /// become the committed ones, and CECheckmateComplete fires once for all four players.
    /// </summary>
    public void checkmateUpdateComplete()
    {
        for (Int16 i = 0; i < 4; i++)
        {
            if (tempKingInCheckBy[i] != kingInCheckBy[i] && CEInCheckChange != null) 
            {
                CEInCheckChange(tempKingInCheck[i],kingPos[i],i,tempKingInCheckBy[i],kingInCheck[i],kingInCheckBy[i]);
            }
            kingInCheck[i] = tempKingInCheck[i];
            kingInCheckBy[i] = tempKingInCheckBy[i];
        }
		
        if (CECheckmateComplete != null) 
        {
            CECheckmateComplete();
        }
    }
	
    /// <summary>
    /// Keeps the first target for a given cell. A later target with the same tPos is dropped even
    /// if its origin, type or attribute differ, so the order of the passes in updatePieceTargets
    /// decides which one is kept.
    /// </summary>
    public void addTargetForPiece(ChessPiece theChessPiece, Coord atPos, Int16 ofType, Int16 pieceID, Int16 withAttr, Coord origin)
    {
        Boolean tooClose = false;
			
        foreach(Target targ in theChessPiece.targets)
        {
            if (targ.tPos.x == atPos.x && targ.tPos.y == atPos.y)
            {
                tooClose = true;
            }
        }
			
        if (!tooClose) {
            Target aTarget = new Target();

            aTarget.oPos = new Coord(origin.x,origin.y);

            aTarget.tPos = new Coord(atPos.x,atPos.y);
            aTarget.tType = ofType;
            aTarget.tPieceID = pieceID;
            aTarget.tAttr = withAttr;

            theChessPiece.targets.Add(aTarget);
        }
    }

    /// <summary>
    /// Moves one cell's four array entries to another cell, overwriting whatever was there, and
    /// empties the source. kingPos stays in step when the moved piece is type 1.
    /// </summary>
    public void updateTargetingGridArrays(Coord targetPos, Coord storePos, Int16 pieceType, Int16 player)
    {
        aPlayer[targetPos.x,targetPos.y] = aPlayer[storePos.x,storePos.y];
        aPieceID[targetPos.x,targetPos.y] = aPieceID[storePos.x,storePos.y];
        aPieceType[targetPos.x,targetPos.y] = aPieceType[storePos.x,storePos.y];
        aCanAttack[targetPos.x,targetPos.y] = aCanAttack[storePos.x,storePos.y];

        aPlayer[storePos.x,storePos.y] = -1;
        aPieceID[storePos.x,storePos.y] = -1;
        aPieceType[storePos.x,storePos.y] = -1;
        aCanAttack[storePos.x,storePos.y] = -1;

        if (pieceType == 1)
            kingPos[player] = targetPos;

    }

    /// <summary>
    /// Simulates the move on the arrays and on the piece record, asks kingIsInCheck about the
    /// piece's owner, then restores both. It uses and overwrites the single temp snapshot. Callers
    /// pass empty destinations; captures are simulated separately in updatePieceTargets.
    /// </summary>
    public Boolean moveIsCheckFree(ChessPiece theChessPiece, Coord sourcePt, Coord targetPt)
    {
        storeTempBoardArrays();

        theChessPiece.piecePosition = new Coord(targetPt.x,targetPt.y);
        updateTargetingGridArrays(targetPt, sourcePt, theChessPiece.getPieceType(), theChessPiece.piecePlayer);

        Boolean checkFree = !kingIsInCheck(theChessPiece.piecePlayer);

        theChessPiece.piecePosition = new Coord(sourcePt.x,sourcePt.y);

        restoreTempBoardArrays();

        return checkFree;
    }

    /// <summary>
    /// Rebuilds one piece's target list from the current arrays. Standard movement tries, from each
    /// origin cell: plain moves, a secret-passage move, attacks along aMoves and a secret-passage
    /// attack, keeping only those that are check-free. Each target stores the transformed
    /// destination and the origin cell; type is 0 for a move or 1 for a capture, with the captured
    /// ID. The attribute is 0, 1 for a passage, or 2 when leaving the chaos cells.
    /// </summary>
    public void updatePieceTargets(ChessPiece theChessPiece)
    {
        theChessPiece.targets.Clear();
			
        Coord aDirPoint;
        Coord aTestPoint;
        Coord thePos = theChessPiece.piecePosition;
			
        if (movementType == 0)
        {
            Boolean passTest;
				
            var tempCoords = new List<Coord>();
				
            // A piece standing off the chaos cells, or on them with the ability to use chaos,
            // starts from every cell outCoordArray lists for its position. A piece on a chaos cell
            // without that ability moves only from where it stands.
            if (!cellIsOnChaosSymbol(thePos) || cellIsOnChaosSymbol(thePos) && theChessPiece.canUseChaos)
            {    // is square NOT part of Chaos Symbol or can this piece use Chaos?
                tempCoords = new List<Coord>(outCoordArray(thePos));
            }
            else
            {    // or is square part of Chaos Symbol and this piece can not use Chaos?
                tempCoords.Add(new Coord(thePos.x, thePos.y));
            }
				
            foreach (var tempCoord in tempCoords)
            {
                var thePosi = tempCoord;
                // Origin cells held by a different piece are skipped; the piece's own cell passes
                // because its own ID is excluded.
                if (thePosi.x >= 0 && !positionIsOccupiedByPieceOtherThan(thePosi,theChessPiece.pieceID))
                {
                    // The quadrant of the origin cell picks the vector set: oMoves inside the
                    // owner's quadrant, gMoves inside anyone else's.
                    if (cellIsInKingdom(thePosi) == theChessPiece.piecePlayer)
                    {  // if we are in our own Kingdom
								
                        foreach (var oMove in theChessPiece.oMoves)
                        {
                            // Move vectors are written for player 0 and turned a quarter turn per
                            // player; for example (0,1) becomes (1,0) for player 1.
                            aDirPoint = rotateCoordForPlayer(oMove, theChessPiece.piecePlayer);
									
                            aTestPoint = new Coord((Int16)(thePosi.x + aDirPoint.x),(Int16)(thePosi.y + aDirPoint.y));
										
                            // Bounds are checked on the raw sum before inCoordTransform, so a
                            // vector ending in a castle nook is path-tested at the nook cell
                            // itself.
                            if (aTestPoint.x>=0 && aTestPoint.x<=13 && aTestPoint.y>=0 && aTestPoint.y<=13)
                            {	// if target Pos is 'on the board'/not beyond edge of gameboard
										
                                passTest = checkMoveForValid(thePosi,aTestPoint,theChessPiece) == 1 ? true : false;
										
                                if (passTest)
                                {		// if target square exists and can be navigated by movement

                                    // Both the check test and the stored target use the
                                    // transformed cell, so nook cells collapse onto their castle's
                                    // representative cell.
                                    var checkFree = moveIsCheckFree(theChessPiece, theChessPiece.piecePosition, inCoordTransform(aTestPoint));
											
                                    aTestPoint = inCoordTransform(aTestPoint);
                                    if (checkFree)
                                    {		// if this move will not put king in check....

                                        // A vector that ends back on the piece's own cell,
                                        // possible from a nook or chaos origin, is not a move.
                                        if (!(aTestPoint.x == thePos.x && aTestPoint.y == thePos.y))
                                        {
                                            // Attribute 2 marks a move that starts from a chaos
                                            // cell other than the one the piece stands on.
                                            if (!(thePos.x == thePosi.x && thePos.y == thePosi.y) && cellIsOnChaosSymbol(thePos))
                                            { // moving off of the chaos symbol....
                                                addTargetForPiece(theChessPiece,aTestPoint,0,0,2,thePosi);
                                            }
                                            else
                                            {
                                                addTargetForPiece(theChessPiece,aTestPoint,0,0,0,thePosi);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {											// or if we are in another player's kingdom...

                        // Same steps as the own-quadrant branch, using gMoves instead of oMoves.
                        foreach (var gMove in theChessPiece.gMoves)
                        {
                            aDirPoint = rotateCoordForPlayer(gMove, theChessPiece.piecePlayer);
									
                            aTestPoint = new Coord((Int16)(thePosi.x + aDirPoint.x),(Int16)(thePosi.y + aDirPoint.y));
										
                            if (aTestPoint.x>=0 && aTestPoint.x<=13 && aTestPoint.y>=0 && aTestPoint.y<=13)
                            {   // is target Pos 'on the board'/not beyond edge of gameboard
										
                                passTest = checkMoveForValid(thePosi,aTestPoint,theChessPiece) == 1 ? true : false;
                                if (passTest)
                                {   // if target square exists and can be navigated by movement

                                    var checkFree = moveIsCheckFree(theChessPiece, theChessPiece.piecePosition, inCoordTransform(aTestPoint));
										
                                    aTestPoint = inCoordTransform(aTestPoint);
										
                                    if (checkFree)
                                    {// if this move will not put king in check......

                                        if (!(aTestPoint.x == thePos.x && aTestPoint.y == thePos.y))
                                        {
                                            if (!(thePos.x == thePosi.x && thePos.y == thePosi.y) && cellIsOnChaosSymbol(thePos))
                                            { // moving off of the chaos symbol....
                                                addTargetForPiece(theChessPiece,aTestPoint,0,0,2,thePosi);
                                            }
                                            else
                                            {
                                                addTargetForPiece(theChessPiece,aTestPoint,0,0,0,thePosi);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
								
                    // Passage cells all have one coordinate equal to 3 or 10, which lies outside
                    // the 3×3 castle blocks, so the untransformed point is also the one that gets
                    // stored.
                    aTestPoint = secretPassageFor(thePosi);
                    // A pID of -1 matches no piece, so this is a plain occupancy test; a passage
                    // move needs an empty partner cell.
                    if (aTestPoint.x != -1 && !positionIsOccupiedByPieceOtherThan(aTestPoint,-1))
                    {// if there is a valid secret passage AND target position is NOT occupied by a piece

                        var checkFree = moveIsCheckFree(theChessPiece, theChessPiece.piecePosition, inCoordTransform(aTestPoint));
                        if (checkFree)
                        {// if this move will not put king in check...
                            addTargetForPiece(theChessPiece,aTestPoint,0,0,1,thePosi);
                        }
                    }
								
                    foreach (var aMove in theChessPiece.aMoves)
                    {// our ATTACK PASS for movement
							
                        aDirPoint = rotateCoordForPlayer(aMove, theChessPiece.piecePlayer);
							
                        aTestPoint = new Coord((Int16)(thePosi.x + aDirPoint.x),(Int16)(thePosi.y + aDirPoint.y));
							
                        if (aTestPoint.x>=0 && aTestPoint.x<=13 && 
                            aTestPoint.y>=0 && aTestPoint.y<=13) 		{	// if target Pos is 'on the board'/not beyond edge of gameboard
								
                            passTest = checkMoveForAttack(thePosi,aTestPoint,theChessPiece) == 1 ? true : false;
								
                            if (passTest)
                            {				// if combined move and attack can navigate between source and target without obstruction
                                // Simulates the capture. The captured piece goes off the board so
                                // testKingInCheckFrom ignores it, the mover's array entries
                                // overwrite the captured piece's cell, and the mover's real cell
                                // is emptied. Everything is put back before the result is used.
                                storeTempBoardArrays();

                                Coord storePos = theChessPiece.piecePosition;
                                aTestPoint = inCoordTransform(aTestPoint);

                                // checkMoveForAttack only passes when it found a capturable piece
                                // at this transformed cell, so this reads that piece's ID.
                                Int16 removePiece = idForPieceAtPosition(aTestPoint);

                                thePieces[removePiece].piecePosition = new Coord(-1,-1);

                                theChessPiece.piecePosition = new Coord(aTestPoint.x,aTestPoint.y);

                                aPlayer[aTestPoint.x,aTestPoint.y] = aPlayer[storePos.x,storePos.y];
                                aPieceID[aTestPoint.x,aTestPoint.y] = aPieceID[storePos.x,storePos.y];
                                aPieceType[aTestPoint.x,aTestPoint.y] = aPieceType[storePos.x,storePos.y];
                                aCanAttack[aTestPoint.x,aTestPoint.y] = aCanAttack[storePos.x,storePos.y];

                                aPlayer[storePos.x,storePos.y] = -1;
                                aPieceID[storePos.x,storePos.y] = -1;
                                aPieceType[storePos.x,storePos.y] = -1;
                                aCanAttack[storePos.x,storePos.y] = -1;

                                // kingPos is updated at activePlayer's index, and the check test
                                // below is also for activePlayer.
                                if (theChessPiece.getPieceType() == 1)
                                    kingPos[activePlayer] = new Coord(aTestPoint.x,aTestPoint.y);

                                var checkFree = !kingIsInCheck(activePlayer);

                                theChessPiece.piecePosition  = new Coord(storePos.x,storePos.y);

                                thePieces[removePiece].piecePosition = new Coord(aTestPoint.x,aTestPoint.y);

                                restoreTempBoardArrays();

                                if (checkFree)
                                { // if doing this move attack will not put player in check

                                    if (!(aTestPoint.x == thePos.x && aTestPoint.y == thePos.y))
                                    {
                                        if (!(thePos.x == thePosi.x && thePos.y == thePosi.y) && cellIsOnChaosSymbol(thePos))
                                        { // attacking off of the chaos symbol....
                                            addTargetForPiece(theChessPiece,aTestPoint,1,removePiece,2,thePosi);
                                        }
                                        else
                                        {
                                            addTargetForPiece(theChessPiece,aTestPoint,1,removePiece,0,thePosi);
                                        }
                                    }
                                }
                            }
                        }
                    }
						
                    aTestPoint = secretPassageFor(thePosi);
                    // Secret-passage capture: the occupant must accept attacks from the mover's
                    // owner, and the mover must be able to attack the occupant's owner.
                    if (aTestPoint.x != -1 && positionIsOccupiedByPieceOtherThan(aTestPoint,-1))
                    {// if theres a secret passage AND secret passage position IS occupied.

                        ChessPiece secPassPiece = thePieces[idForPieceAtPosition(aTestPoint)];
                        Int16 secretPlayer = secPassPiece.piecePlayer;

                        if (secPassPiece.canBeAttackedByPlayer(theChessPiece.piecePlayer)
                            && theChessPiece.canAttackPlayer(secretPlayer))
                        {
                            storeTempBoardArrays();

                            Coord storePos = theChessPiece.piecePosition;

                            Int16 removePiece = idForPieceAtPosition(aTestPoint);

                            thePieces[removePiece].piecePosition = new Coord(-1,-1);

                            theChessPiece.piecePosition = new Coord(aTestPoint.x,aTestPoint.y);

                            aPlayer[aTestPoint.x,aTestPoint.y] = aPlayer[storePos.x,storePos.y];
                            aPieceID[aTestPoint.x,aTestPoint.y] = aPieceID[storePos.x,storePos.y];
                            aPieceType[aTestPoint.x,aTestPoint.y] = aPieceType[storePos.x,storePos.y];
                            aCanAttack[aTestPoint.x,aTestPoint.y] = aCanAttack[storePos.x,storePos.y];

                            aPlayer[storePos.x,storePos.y] = -1;
                            aPieceID[storePos.x,storePos.y] = -1;
                            aPieceType[storePos.x,storePos.y] = -1;
                            aCanAttack[storePos.x,storePos.y] = -1;

                            if (theChessPiece.getPieceType() == 1)
                                kingPos[activePlayer] = new Coord(aTestPoint.x,aTestPoint.y);

                            var checkFree = !kingIsInCheck(activePlayer);

                            theChessPiece.piecePosition  = new Coord(storePos.x,storePos.y);

                            thePieces[removePiece].piecePosition = new Coord(aTestPoint.x,aTestPoint.y);

                            restoreTempBoardArrays();

                            if (checkFree)
                            { // if doing this move attack will not put player in check

                                // Recorded as a capture (type 1) with the passage attribute 1.
                                addTargetForPiece(theChessPiece,aTestPoint,1,removePiece,1,thePosi);
                            }

                        }
                    }
                } // End if position is not occupied by another piece
            } // End for tempCoords
        }  // End Movement Type Standard
        else
        {
            // Other movement types make every cell except the piece's own a target: type 1 with
            // the occupant's ID when the cell is occupied, otherwise type 0. There is no path,
            // castle or check test, and the origin equals the destination.
            for (Int16 i=0; i<14; i++)
            {
                for (Int16 j=0; j<14; j++)
                {
                    if (!(i == thePos.x && j == thePos.y))
                    {
                        if (aPieceID[i,j] == -1)
                        {
                            addTargetForPiece(theChessPiece, new Coord(i,j),  0, 0, 0, new Coord(i,j));
                        }
                        else
                        {
                            addTargetForPiece(theChessPiece, new Coord(i,j),  1, aPieceID[i,j], 0, new Coord(i,j));
                        }
                    }
                }
            }
        }
    }
	
    /// <summary>
    /// Returns true when the piece could capture kingPlayer's king from where it stands: directly
    /// through a secret passage, or along an aMoves vector accepted by checkMoveForAttack. Vectors
    /// are rotated by activePlayer, so callers set it to the piece's owner first, as kingIsInCheck
    /// does. A piece whose own player is recorded in kingInCheck as being in check never counts.
    /// </summary>
    public Boolean testKingInCheckFrom(ChessPiece theChessPiece, Int16 kingPlayer)
    {
        if (!kingInCheck[theChessPiece.piecePlayer])
        {
            Coord aDirPoint;
            Coord aTestPoint;

            Coord thePos = theChessPiece.piecePosition;
				
            // No further condition applies: a piece on a passage cell whose partner cell holds the
            // king gives check.
            aTestPoint = secretPassageFor(thePos);
            if (aTestPoint.x != -1 && aTestPoint.x == kingPos[kingPlayer].x && aTestPoint.y == kingPos[kingPlayer].y)
                return true;
				
            // Pieces on chaos cells that can use chaos, and pieces anywhere in a castle block, are
            // tested from every cell of their group.
            if (cellIsOnChaosSymbol(thePos) && theChessPiece.canUseChaos || cellIsInsideCastle(thePos) != -1)
            {
                var tempCoords = new List<Coord>(outCoordArray(thePos));
                foreach (var tempCoord in tempCoords)
                {
                    thePos = tempCoord;
                    // Off-board pieces, pieces not movable by activePlayer, and origin cells held
                    // by another piece are skipped.
                    if (thePos.x >= 0 && theChessPiece.canBeMovedByPlayer(activePlayer) && 	// if we are not a captured, neutralized piece
                        !positionIsOccupiedByPieceOtherThan(thePos,theChessPiece.pieceID))
                    {	 // and we are on a square not occupied by another piece

                        foreach (var aMove in theChessPiece.aMoves)
                        {
                            aDirPoint = rotateCoordForPlayer(aMove, activePlayer);
							
                            // The king comparison uses the transformed cell, while
                            // checkMoveForAttack receives the raw cell and transforms the cells it
                            // reads.
                            aTestPoint = inCoordTransform(new Coord((Int16)(thePos.x + aDirPoint.x),(Int16)(thePos.y + aDirPoint.y)));
							
                            if (kingPos[kingPlayer].x == aTestPoint.x && kingPos[kingPlayer].y == aTestPoint.y &&
                                checkMoveForAttack(thePos,new Coord((Int16)(thePos.x + aDirPoint.x),(Int16)(thePos.y + aDirPoint.y)),theChessPiece) == 1)
                            {    // simulate the move to see if it is a valid move and an attack on the king...
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                if (thePos.x >= 0 && theChessPiece.canBeMovedByPlayer(activePlayer) && 	// if we are not a captured, neutralized piece
                    !positionIsOccupiedByPieceOtherThan(thePos,theChessPiece.pieceID))
                {	 // and we are on a square not occupied by another piece

                    foreach (var aMove in theChessPiece.aMoves)
                    {
                        aDirPoint = rotateCoordForPlayer(aMove, activePlayer);
						
                        aTestPoint = inCoordTransform(new Coord((Int16)(thePos.x + aDirPoint.x),(Int16)(thePos.y + aDirPoint.y)));
						
                        if (kingPos[kingPlayer].x == aTestPoint.x && kingPos[kingPlayer].y == aTestPoint.y &&
                            checkMoveForAttack(thePos,new Coord((Int16)(thePos.x + aDirPoint.x),(Int16)(thePos.y + aDirPoint.y)),theChessPiece) == 1)
                        {    // simulate the move to see if it is a valid move and an attack on the king...
							
                            return true;
                        }
                    }
                }
            }
                
        }
			
        return false;
    }

    /// <summary>
    /// Collects candidate attackers cheaply, then runs the full testKingInCheckFrom only on flagged
    /// pieces. Candidates are other players' type-5 pieces, the nearest other-player piece along
    /// each of the eight rays from each cell of the king's group, other players' pieces on the
    /// passage cells of the king's quadrant, and other players' pieces on the chaos cells.
    /// activePlayer is restored before either return.
    /// </summary>
    public Boolean kingIsInCheck(Int16 thePlayer)
    {
        Int16 storeActivePlayer = activePlayer;

        // Buffer.BlockCopy counts bytes and a Boolean takes one, so the 200 flags take 200 bytes.
        Buffer.BlockCopy(checkPieceReset, 0, checkPiece, 0, checkPieceReset.Length*1); // 1 == sizeof(Boolean)
			
        // Process all king threats
        Coord aDirPoint;
        Coord aTestPoint;
        Coord bTestPoint;
        Int16 kPID;
        // Other players' type-5 pieces are flagged wherever they stand, independent of the ray,
        // passage and chaos tests below.
        for (Int16 i = 0; i < 14; i++)
        {
            for (Int16 j = 0; j < 14; j++)
            {
                if (aPieceType[i,j] == 5 && aPlayer[i,j] != thePlayer) checkPiece[aPieceID[i,j]] = true;
            }
        }

        foreach (var theKPos in outCoordArray(kingPos[thePlayer]))
        {
            aDirPoint = new Coord(theKPos.x,theKPos.y);
            for (Int16 i = 0; i <= 7; i++)
            {
                // Walks one direction on raw coordinates, reading each cell through
                // inCoordTransform, until a piece is found or the walk leaves the board. Only the
                // first piece in each direction becomes a candidate.
                aTestPoint = nextPosForPointWithDirection(aDirPoint, i);
                kPID = 0;
                while (kPID == 0 && aTestPoint.x>=0 && aTestPoint.y>=0 && aTestPoint.x<=13 && aTestPoint.y<=13)
                {
                    bTestPoint = inCoordTransform(aTestPoint);
                    if (aPieceID[bTestPoint.x,bTestPoint.y] != -1)
                        kPID = aPieceID[bTestPoint.x,bTestPoint.y];
                        
                    else
                        aTestPoint = nextPosForPointWithDirection(aTestPoint, i);
                }
					
                if (kPID != 0)
                {
                    bTestPoint = inCoordTransform(aTestPoint);
                    if (aPlayer[bTestPoint.x,bTestPoint.y] != thePlayer)
                    {
                        checkPiece[kPID] = true;
					}
                }
            }
        }
        // cellIsInKingdom gives the quadrant holding the king, and secretPassagesForCastle gives
        // that quadrant's six passage cells.
        var testPassagePoints = secretPassagesForCastle(cellIsInKingdom(kingPos[thePlayer]));
        foreach (var testPassagePoint in testPassagePoints)
        {
            bTestPoint = testPassagePoint;
            kPID = aPieceID[bTestPoint.x,bTestPoint.y];
            if (kPID != -1 && aPlayer[bTestPoint.x,bTestPoint.y] != thePlayer)
            {
                checkPiece[kPID] = true;
            }
        }

        // The four chaos cells are checked one by one; type-5 pieces there were already flagged by
        // the scan above.
        if (aPieceID[6,6] != -1 && aPlayer[6,6] != thePlayer && aPieceType[6,6] != 5) checkPiece[aPieceID[6,6]] = true;
        if (aPieceID[6,7] != -1 && aPlayer[6,7] != thePlayer && aPieceType[6,7] != 5) checkPiece[aPieceID[6,7]] = true;
        if (aPieceID[7,6] != -1 && aPlayer[7,6] != thePlayer && aPieceType[7,6] != 5) checkPiece[aPieceID[7,6]] = true;
        if (aPieceID[7,7] != -1 && aPlayer[7,7] != thePlayer && aPieceType[7,7] != 5) checkPiece[aPieceID[7,7]] = true;

        // Only IDs 101 to 176 are examined, in ascending order, and the first confirmed threat
        // ends the search.
        for (Int16 i = 101; i < 177; i++)
        {
            if (checkPiece[i])
            {
					
                ChessPiece theChessPiece = thePieces[i];
				
                // The rotation inside testKingInCheckFrom follows activePlayer, so it takes the
                // candidate's owner.
                activePlayer = theChessPiece.piecePlayer;
                if (testKingInCheckFrom(theChessPiece, thePlayer))
                {
                    activePlayer = storeActivePlayer;
						
                    targetIterations++;
						
                    return true;
                }
            }
        }
			
        activePlayer = storeActivePlayer;
        targetIterations+=1;
			
        return false;
    }

    /// <summary>
    /// Reads the transformed cell. Passing -1 as pID matches no ID, which makes this a plain
    /// occupancy test.
    /// </summary>
    public Boolean positionIsOccupiedByPieceOtherThan(Coord pos, Int16 pID)
    {
        pos = inCoordTransform(pos);
			
        if (aPieceID[pos.x,pos.y] != -1 && aPieceID[pos.x,pos.y] != pID)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns 1 when the piece may move from fromPos to an empty toPos, else 0. Leapers test only
    /// the destination, for castle permission and emptiness. Other pieces step one cell at a time,
    /// changing each of x and y by at most one per step; every cell passed, including the
    /// destination, must be permitted and either empty or hold the piece itself.
    /// </summary>
    public Int16 checkMoveForValid(Coord fromPos, Coord toPos, ChessPiece thePiece)
    {
        Int16 fromX = fromPos.x;
        Int16 fromY = fromPos.y;
        Int16 toX = toPos.x;
        Int16 toY = toPos.y;
        Int16 passCheck = 1;
        Int16 castleN;
			
        numIterations++;
			
        if (thePiece.isLeaper)
        {
            castleN = cellIsInsideCastle(toPos);
				
            // canUseCastle is a bit mask with bit n for castle n; for example a mask of 5 allows
            // castles 0 and 2.
            if (castleN == -1 || ((thePiece.canUseCastle & (1 << castleN)) != 0))
            {// is not inside any castle OR piece can use a castle (player 0 to 3)
					
                Coord thePos = inCoordTransform(toPos);
					
                if (aPieceID[thePos.x,thePos.y] != -1)
                {
                    passCheck = 0;
                }
            }
            else
            {
                passCheck = 0;
            }
        }
        else
        {
            // Example: from (2,2) to (5,3) the path is (3,3), (4,3), (5,3): diagonal while both
            // coordinates differ, then straight.
            while (fromX != toX || fromY != toY)
            {
                if (fromX < toX)
                    fromX++;
					
                if (fromX > toX)
                    fromX--;
					
                if (fromY < toY)
                    fromY++;
					
                if (fromY > toY)
                    fromY--;
					
                // The loop does not stop at the first failure; once passCheck is 0 it stays 0
                // until the path ends.
                castleN = cellIsInsideCastle(new Coord(fromX,fromY));
					
                if (castleN == -1 || ((thePiece.canUseCastle & (1 << castleN)) != 0))
                {// is not inside any castle OR piece can use a castle (player 0 to 3)
						
                    Coord thePos = inCoordTransform(new Coord(fromX,fromY));
							
                    if (aPieceID[thePos.x,thePos.y] != -1 && aPieceID[thePos.x,thePos.y] != thePiece.pieceID)
                    {
                        passCheck = 0;
                    }
                }
                else
                {
                    passCheck = 0;
                }
            }
        }
			
        return passCheck;
    }

    /// <summary>
    /// Returns 1 when the piece can capture at toPos. The target cell's aCanAttack mask must
    /// contain the attacker's owner bit, and the attacker must be able to attack the occupant's
    /// owner. Leapers test only the destination. Sliders walk the same stepped path as
    /// checkMoveForValid, and the first occupied cell decides, giving 1 only when it is toPos and
    /// capturable; a castle cell the piece may not use gives 0.
    /// </summary>
    public Int16 checkMoveForAttack (Coord fromPos, Coord toPos, ChessPiece thePiece)
    {
        Int16 fromX = fromPos.x;
        Int16 fromY = fromPos.y;
        Int16 toX = toPos.x;
        Int16 toY = toPos.y;
			
        Int16 thePlayer = thePiece.piecePlayer;
			
        numIterations++;
			
        Int16 castleN;
			
        if (thePiece.isLeaper)
        {
            castleN = cellIsInsideCastle(toPos);
				
            if (castleN == -1 || ((thePiece.canUseCastle & (1 << castleN))!= 0))
            {// is not inside any castle OR piece can use a castle (player 0 to 3)
					
                Coord thePos = inCoordTransform(toPos);
					
                if (aPieceID[thePos.x,thePos.y] != -1)
                {
                    Int16 targetPlayer = aPlayer[thePos.x,thePos.y];
						
                    // Example: an attacker owned by player 2 needs bit 4 set, so a cell mask of 5
                    // (players 0 and 2) passes.
                    if (((1 << thePlayer) & aCanAttack[thePos.x,thePos.y]) != 0 && thePiece.canAttackPlayer(targetPlayer))
                    {
                        return 1;
                    }
                }
            }
        }
        else
        {
            castleN = cellIsInsideCastle(new Coord(fromX,fromY));
            while (fromX != toX || fromY != toY)
            {
                if (fromX < toX)
                {
                    fromX++;
                }
                if (fromX > toX)
                {
                    fromX--;
                }
                if (fromY < toY)
                {
                    fromY++;
                }
                if (fromY > toY)
                {
                    fromY--;
                }
                    
                castleN = cellIsInsideCastle(new Coord(fromX,fromY));
                    
                if (castleN == -1 || ((thePiece.canUseCastle & (1 << castleN)) != 0))
                {// is not inside any castle OR piece can use a castle (player 0 to 3)
						
                    Coord thePos = inCoordTransform(new Coord(fromX,fromY));
						
                    if (aPieceID[thePos.x,thePos.y] != -1)
                    {
                        Int16 targetPlayer = aPlayer[thePos.x,thePos.y];
							
                        if (((1 << thePlayer) & aCanAttack[thePos.x,thePos.y]) != 0 && thePiece.canAttackPlayer(targetPlayer))
                        {
                            if (fromX == toX && fromY == toY)
                                return 1;
                            else
                                return 0;
                        }
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
					
            }
        }
        // An empty path all the way to toPos ends here with 0, since there is nothing to capture.
        return 0;
    }

    #region Utilities

    /// <summary>
    /// Directions 0–7 step to the eight neighbours: 0 is +y, 2 is +x, 4 is -y and 6 is -x, with the
    /// odd values the diagonals between them. Any other value returns the same cell.
    /// </summary>
    public Coord nextPosForPointWithDirection (Coord inPoint, Int16 dir)
    {
        switch (dir)
        {
            case 0:
                return new Coord(inPoint.x,(Int16)(inPoint.y+1));
            case 1:
                return new Coord((Int16)(inPoint.x+1),(Int16)(inPoint.y+1));
            case 2:
                return new Coord((Int16)(inPoint.x+1),inPoint.y);
            case 3:
                return new Coord((Int16)(inPoint.x+1),(Int16)(inPoint.y-1));
            case 4:
                return new Coord(inPoint.x,(Int16)(inPoint.y-1));
            case 5:
                return new Coord((Int16)(inPoint.x-1),(Int16)(inPoint.y-1));
            case 6:
                return new Coord((Int16)(inPoint.x-1),(inPoint.y));
            case 7:
                return new Coord((Int16)(inPoint.x-1),(Int16)(inPoint.y+1));
            default:
                return new Coord(inPoint.x,inPoint.y);
        }
    }
	
	/**
	 * Determines if the coordinate provided is in one of the actual castles of a player
	 * too be used for determining the castle's individual 'nook' points.
	 * @param Coord pos - the coordinate to test
	 * @return Int16 number of castle if pos is within the castle, -1 if outside a castle.
	 */
    public Int16 cellIsInsideCastle(Coord pos)
    {
        // Castle numbers follow the corners: 0 is low x with low y, 1 is low x with high y, 2 is
        // high with high, 3 is high x with low y. Negative coordinates also fall into castle 0.
        if (pos.x <= 2 && pos.y <= 2)
        {
            return 0;
        }
        if (pos.x <= 2 && pos.y >= 11)
        {
            return 1;
        }
        if (pos.x >= 11 && pos.y >= 11)
        {
            return 2;
        }
        if (pos.x >= 11 && pos.y <= 2)
        {
            return 3;
        }
        return -1;
    }
	
	/**
	 * Determines if the coordinate provided is known portion of the Chaos symbol in the center of the
	 * board to make it easier to cause movement and attack effects.
	 * @param Coord pos - the coordinate to test
	 * @return Boolean true or false if the pos matches a 'chaos cell'
	 */
    public Boolean cellIsOnChaosSymbol(Coord pos)
    {
        if (pos.x >= 6 && pos.x <= 7 && pos.y >= 6 && pos.y <= 7)
        {
            return true;
        }
        return false;
    }
	

    /// <summary>
    /// Splits the board into four 7×7 quadrants numbered like the castles: 0 covers x 0–6, y 0–6; 1
    /// covers x 0–6, y 7–13; 2 covers x 7–13, y 7–13; 3 covers x 7–13, y 0–6.
    /// </summary>
    public Int16 cellIsInKingdom(Coord pos)
    {
        if (pos.x <= 6 && pos.y <= 6)
        {
            return 0;
        }
        if (pos.x <= 6 && pos.y >= 7)
        {
            return 1;
        }
        if (pos.x >= 7 && pos.y >= 7)
        {
            return 2;
        }
        if (pos.x >= 7 && pos.y <= 6)
        {
            return 3;
        }
        return -1;
    }

    /// <summary>
    /// Turns a player-0 vector a quarter turn per player: (x,y) becomes (y,-x) for player 1,
    /// (-x,-y) for player 2 and (-y,x) for player 3. For example (1,2) becomes (2,-1), (-1,-2) and
    /// (-2,1). Any other player value leaves the vector unchanged.
    /// </summary>
    public Coord rotateCoordForPlayer(Coord pos, Int16 player)
    {
        switch (player)
        {
            case 0:
                return new Coord(pos.x,pos.y);
            case 1:
                return new Coord(pos.y,(Int16)(0-pos.x));
            case 2:
                return new Coord((Int16)(0-pos.x),(Int16)(0-pos.y));
            case 3:
                return new Coord((Int16)(0-pos.y),pos.x);
            default:
                return new Coord(pos.x,pos.y);
        }
    }

    /// <summary>
    /// Collapses castle cells onto representative cells. In each corner block, the two cells beside
    /// the inner diagonal cell map to it, and the four edge cells next to the corner map to the
    /// corner. For example (1,2) and (2,1) become (1,1), and (0,1) becomes (0,0). Every other cell,
    /// including (2,2), comes back unchanged.
    /// </summary>
    public Coord inCoordTransform(Coord inCoord)
    {
        Int16 x = inCoord.x;
        Int16 y = inCoord.y;
        if ((x <= 2 && y <= 2) ||
            (x <= 2 && y >= 11) ||
            (x >= 11 && y >= 11) ||
            (x >= 11 && y <= 2))
        {
            if ((x == 1 && y == 2) ||
                (x == 2 && y == 1))
            {
                return new Coord(1,1);
            }
            else if ((x == 0 && y == 2) ||
                     (x == 0 && y == 1) ||
                     (x == 1 && y == 0) ||
                     (x == 2 && y == 0))
            {
                return new Coord(0,0);
            }
            else if ((x == 1 && y == 11) ||
                     (x == 2 && y == 12))
            {
                return new Coord(1,12);
            }
            else if ((x == 0 && y == 11) ||
                     (x == 0 && y == 12) ||
                     (x == 1 && y == 13) ||
                     (x == 2 && y == 13))
            {
                return new Coord(0,13);
            }
            else if ((x == 11 && y == 12) ||
                     (x == 12 && y == 11))
            {
                return new Coord(12,12);
            }
            else if ((x == 11 && y == 13) ||
                     (x == 12 && y == 13) ||
                     (x == 13 && y == 12) ||
                     (x == 13 && y == 11))
            {
                return new Coord(13,13);
            }
            else if ((x == 11 && y == 1) ||
                     (x == 12 && y == 2))
            {
                return new Coord(12,1);
            }
            else if ((x == 11 && y == 0) ||
                     (x == 12 && y == 0) ||
                     (x == 13 && y == 1) ||
                     (x == 13 && y == 2))
            {
                return new Coord(13,0);
            }
            else
            {
                return inCoord;
            }
        }
        else
        {
            return inCoord;
        }
    }
	
    /// <summary>
    /// Inverse of inCoordTransform for representative cells: it returns every cell that maps onto
    /// the given one, itself included; for example (1,1) gives (1,2), (1,1) and (2,1). Any chaos
    /// cell gives all four chaos cells, and any other cell gives a one-item list holding itself.
    /// </summary>
    public List<Coord> outCoordArray(Coord inCoord)
    {
        Int16 x = inCoord.x;
        Int16 y = inCoord.y;
        List<Coord> aList;
			
        if ((x <= 1 && y <= 1) ||
            (x <= 1 && y >= 12) ||
            (x >= 12 && y >= 12) ||
            (x >= 12 && y <= 1) ||
            (x >= 6 && x <= 7 && y >= 6 && y <= 7))
        {
            if (x >= 6 && x <= 7 && y >= 6 && y <= 7)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(6,6));
                aList.Add(new Coord(6,7));
                aList.Add(new Coord(7,6));
                aList.Add(new Coord(7,7));
					
                return aList;
            }
            else if (x == 1 && y == 1)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(1,2));
                aList.Add(new Coord(1,1));
                aList.Add(new Coord(2,1));
					
                return aList;
            }
            else if (x == 0 && y == 0)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(0,2));
                aList.Add(new Coord(0,1));
                aList.Add(new Coord(0,0));
                aList.Add(new Coord(1,0));
                aList.Add(new Coord(2,0));
					
                return aList;
            }
            else if (x == 1 && y == 12)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(1,11));
                aList.Add(new Coord(1,12));
                aList.Add(new Coord(2,12));
					
                return aList;
            }
            else if (x == 0 && y == 13)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(0,11));
                aList.Add(new Coord(0,12));
                aList.Add(new Coord(0,13));
                aList.Add(new Coord(1,13));
                aList.Add(new Coord(2,13));
					
                return aList;
            }
            else if (x == 12 && y == 12)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(11,12));
                aList.Add(new Coord(12,12));
                aList.Add(new Coord(12,11));
					
                return aList;
            }
            else if (x == 13 && y == 13)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(11,13));
                aList.Add(new Coord(12,13));
                aList.Add(new Coord(13,13));
                aList.Add(new Coord(13,12));
                aList.Add(new Coord(13,11));
					
                return aList;
            }
            else if (x == 12 && y == 1)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(11,1));
                aList.Add(new Coord(12,1));
                aList.Add(new Coord(12,2));
					
                return aList;
            }
            else if (x == 13 && y == 0)
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(11,0));
                aList.Add(new Coord(12,0));
                aList.Add(new Coord(13,0));
                aList.Add(new Coord(13,1));
                aList.Add(new Coord(13,2));
					
                return aList;
            }
            else
            {
                aList = new List<Coord>();
					
                aList.Add(new Coord(x,y));
					
                return aList;
            }
        }
        else
        {
            aList = new List<Coord>();
			
            aList.Add(new Coord(x,y));
        }
		
        return aList;
    }

    /// <summary>
    /// Pairs cells on rows and columns 3 and 10 next to each castle. In corner 0, (3,n) and (n,3)
    /// lead to each other for n from 0 to 2, and the other corners mirror this, for example (3,13)
    /// with (0,10). Every other cell gives (-1,-1).
    /// </summary>
    public Coord secretPassageFor(Coord inCoord)
    {
        Int16 x = inCoord.x;
        Int16 y = inCoord.y;
			
        if ((x <= 3 && y <= 3) ||
            (x <= 3 && y >= 10) ||
            (x >= 10 && y >= 10) ||
            (x >= 10 && y <= 3))
        {
            // Cells with x == y or x == 13 - y lie on the diagonals through the corners and have
            // no passage.
            if (x != y && x != 13-y)
            {
                if (x == 3 && y == 0)
                {
                    return new Coord(0,3);
                }
                else if (x == 3 && y == 1)
                {
                    return new Coord(1,3);
                }
                else if (x == 3 && y == 2)
                {
                    return new Coord(2,3);
                }
                else if (x == 0 && y == 3)
                {
                    return new Coord(3,0);
                }
                else if (x == 1 && y == 3)
                {
                    return new Coord(3,1);
                }
                else if (x == 2 && y == 3)
                {
                    return new Coord(3,2);
                }
                else if (x == 3 && y == 13)
                {
                    return new Coord(0,10);
                }
                else if (x == 3 && y == 12)
                {
                    return new Coord(1,10);
                }
                else if (x == 3 && y == 11)
                {
                    return new Coord(2,10);
                }
                else if (x == 0 && y == 10)
                {
                    return new Coord(3,13);
                }
                else if (x == 1 && y == 10)
                {
                    return new Coord(3,12);
                }
                else if (x == 2 && y == 10)
                {
                    return new Coord(3,11);
                }
                else if (x == 10 && y == 13)
                {
                    return new Coord(13,10);
                }
                else if (x == 10 && y == 12)
                {
                    return new Coord(12,10);
                }
                else if (x == 10 && y == 11)
                {
                    return new Coord(11,10);
                }
                else if (x == 13 && y == 10)
                {
                    return new Coord(10,13);
                }
                else if (x == 12 && y == 10)
                {
                    return new Coord(10,12);
                }
                else if (x == 11 && y == 10)
                {
                    return new Coord(10,11);
                }
                else if (x == 10 && y == 0)
                {
                    return new Coord(13,3);
                }
                else if (x == 10 && y == 1)
                {
                    return new Coord(12,3);
                }
                else if (x == 10 && y == 2)
                {
                    return new Coord(11,3);
                }
                else if (x == 13 && y == 3)
                {
                    return new Coord(10,0);
                }
                else if (x == 12 && y == 3)
                {
                    return new Coord(10,1);
                }
                else if (x == 11 && y == 3)
                {
                    return new Coord(10,2);
                }
            }
        }
        return new Coord(-1,-1);
    }
	
    /// <summary>
    /// The six passage cells of castle cNum, the same cells secretPassageFor pairs in that corner;
    /// null for any number outside 0–3.
    /// </summary>
    public List<Coord> secretPassagesForCastle(Int16 cNum)
    {
        switch (cNum)
        {
            case 0:
                var aCoordL = new List<Coord>();
                aCoordL.Add(new Coord(0,3));
                aCoordL.Add(new Coord(1,3));
                aCoordL.Add(new Coord(2,3));
                aCoordL.Add(new Coord(3,0));
                aCoordL.Add(new Coord(3,1));
                aCoordL.Add(new Coord(3,2));
                return aCoordL;
            case 1:
                aCoordL = new List<Coord>();
                aCoordL.Add(new Coord(0,10));
                aCoordL.Add(new Coord(1,10));
                aCoordL.Add(new Coord(2,10));
                aCoordL.Add(new Coord(3,13));
                aCoordL.Add(new Coord(3,12));
                aCoordL.Add(new Coord(3,11));
                return aCoordL;
            case 2:
                aCoordL = new List<Coord>();
                aCoordL.Add(new Coord(13,10));
                aCoordL.Add(new Coord(12,10));
                aCoordL.Add(new Coord(11,10));
                aCoordL.Add(new Coord(10,13));
                aCoordL.Add(new Coord(10,12));
                aCoordL.Add(new Coord(10,11));
                return aCoordL;
            case 3:
                aCoordL = new List<Coord>();
                aCoordL.Add(new Coord(13,3));
                aCoordL.Add(new Coord(12,3));
                aCoordL.Add(new Coord(11,3));
                aCoordL.Add(new Coord(10,0));
                aCoordL.Add(new Coord(10,1));
                aCoordL.Add(new Coord(10,2));
                return aCoordL;
            default:
                return null;
        }
    }

    #endregion

    public delegate void ChessEngineAIEventHandler (Int16 aiMovePieceID, Coord aiMoveToPos, Coord aiWaypoint1, Coord aiWaypoint2, Int16 aiMoveAttr);
    public event ChessEngineAIEventHandler CEAIHasMove;

    /// <summary>
    /// Runs the AI for activePlayer synchronously, so activePlayer must already be that player. The
    /// counters and the interrupt flag are reset, and CEAIHasMove fires through aiHasMove before
    /// this returns.
    /// </summary>
    public void startAIEngine(Int16 level, Boolean sa0, Boolean sa1, Boolean sa2, Boolean sa3)
    {
        aiLevel = level;
        stillAlive[0] = sa0;
        stillAlive[1] = sa1;
        stillAlive[2] = sa2;
        stillAlive[3] = sa3;
        targetIterations = 0;
        targetTotTime = 0;
        aiInterrupt = false;

        aiMakeMove();
    }
	
    /// <summary>
    /// This method does not move the piece, so positionForPiece still gives the cell the piece is
    /// about to leave. The next search uses it to avoid sending the piece straight back.
    /// </summary>
    public void aiHasMove()
    {
        aiLastMovePiece[activePlayer] = aiMovePieceID;
        aiLastMoveFrom[activePlayer] = positionForPiece(aiMovePieceID);
        if (CEAIHasMove != null)
        {
            CEAIHasMove(aiMovePieceID, aiMoveToPos, aiWaypoint1, aiWaypoint2, aiMoveAttr);
        }
    }

    #region My Move engine version 2
    /// <summary>
    /// Scores every target of activePlayer's on-board pieces and keeps the highest score; ties are
    /// broken by mate, check or a random pick. The score is the captured enemy piece's AI value;
    /// above level 1 it becomes the minimum over opponent replies of that value minus what the
    /// reply captures, plus above level 2 half our best capture after the reply. Piece positions
    /// are changed in place and put back, and the arrays are saved and restored at each level.
    /// </summary>
    public void aiMakeMove()
    {
		
        Coord aTestPoint;
        Coord storePoint;
        Coord storeNeutralPos;

        // Starts below any reachable score, so the first target that passes the filters is kept.
        float bestRating = -999;

        Int16 storeActivePlayer = activePlayer;
        float bRatingHit;
        Int16 aiNullPID;
        Int16 aiThreatPID;

        float enemyMaxHit;
        float ePieceValueScaled;
        float aiThreatValue;
        float checkRating = -999;
        float checkmateRating = -999;

        numIterations = 0;
		
        aiMovePieceID = 0;
        aiMoveToPos = new Coord(-1,-1);
		
        // One generator per search, created with System.Random's default seed, used only for tie
        // breaks.
        System.Random aiVaryTest = new System.Random();
		
        foreach (var thePiece in thePieces)
        {
            if (!aiInterrupt && thePiece.Value.piecePosition.x >= 0)
            {
                activePlayer = storeActivePlayer;

                if (thePieces[thePiece.Key].piecePlayer == storeActivePlayer)
                {
                    // Targets come from a fresh update, so they match the current board rather
                    // than the last updateTargeting run.
                    updatePieceTargets(thePieces[thePiece.Key]);

                    // Only pieces with targets are evaluated; the first-level snapshot of the
                    // arrays and king cells is taken before any simulation.
                    if (thePieces[thePiece.Key].targets.Count > 0)
                    {
                        // store the current backing data
                        Buffer.BlockCopy(aPlayer, 0, aiTempPlayer, 0, aPlayer.Length*2); // 2 == sizeof(Int16)
                        Buffer.BlockCopy(aPieceType, 0, aiTempPieceType, 0, aPieceType.Length*2);
                        Buffer.BlockCopy(aPieceID, 0, aiTempPieceID, 0, aPieceID.Length*2);
                        Buffer.BlockCopy(aCanAttack, 0, aiTempCanAttack, 0, aCanAttack.Length*2);

                        aiTempKingPos[0] = kingPos[0];
                        aiTempKingPos[1] = kingPos[1];
                        aiTempKingPos[2] = kingPos[2];
                        aiTempKingPos[3] = kingPos[3];
						
                        storePoint = new Coord(thePieces[thePiece.Key].piecePosition.x,thePieces[thePiece.Key].piecePosition.y);

                        // The list is copied because the nested updatePieceTargets calls,
                        // including the level-3 pass over our own pieces, clear and refill target
                        // lists during evaluation.
                        var aiTargets = new List<Target>(thePieces[thePiece.Key].targets);
                        foreach (var aiTarget in aiTargets)
                        {
                            if (!aiInterrupt)
                            { // and if we are not interrupted..........

                                enemyMaxHit = 0;
                                // bRatingHit keeps the minimum over opponent replies, so it starts
                                // above any outcome; at level 2 or above it stays 999 when no
                                // opponent piece has a target.
                                bRatingHit = 999;

                                Int16 tempPiece = 0;
									
                                aTestPoint = new Coord(aiTarget.tPos.x,aiTarget.tPos.y);
									
                                // Capturing another player's piece removes it from the board for
                                // the simulation and starts the score at its AI value.
                                if (aiTarget.tType == 1 && thePieces[aiTarget.tPieceID].piecePlayer != storeActivePlayer) 
                                {
                                    tempPiece = aiTarget.tPieceID;
                                    enemyMaxHit = thePieces[tempPiece].aiPieceValue;
                                    thePieces[tempPiece].piecePosition = new Coord(-1,-1);
                                }

                                // Level 2 evaluator... look at Enemy player targets
                                if (aiLevel>1)
                                {
                                    // Our piece is placed on the destination and the arrays
                                    // rebuilt, so opponent targets are computed for the position
                                    // after our move.
                                    thePieces[thePiece.Key].piecePosition = new Coord(aiTarget.tPos.x,aiTarget.tPos.y);

                                    rebuildBoardArrays();

                                    foreach (var thePiece2 in thePieces)
                                    {
                                        // Every other on-board piece not owned by activePlayer is
                                        // tried as a replying piece.
                                        if (thePieces[thePiece2.Key].piecePosition.x >= 0 && thePieces[thePiece2.Key].piecePlayer != activePlayer)
                                        {
                                            Buffer.BlockCopy(aPlayer, 0, aiTempPlayer2, 0, aPlayer.Length*2); // 2 == sizeof(Int16)
                                            Buffer.BlockCopy(aPieceType, 0, aiTempPieceType2, 0, aPieceType.Length*2);
                                            Buffer.BlockCopy(aPieceID, 0, aiTempPieceID2, 0, aPieceID.Length*2);
                                            Buffer.BlockCopy(aCanAttack, 0, aiTempCanAttack2, 0, aCanAttack.Length*2);

                                            aiTempKingPos2[0] = kingPos[0];
                                            aiTempKingPos2[1] = kingPos[1];
                                            aiTempKingPos2[2] = kingPos[2];
                                            aiTempKingPos2[3] = kingPos[3];
											
                                            // updatePieceTargets and the check tests it runs use
                                            // activePlayer, so it follows the replying piece's
                                            // owner.
                                            activePlayer = thePieces[thePiece2.Key].piecePlayer;
											
                                            updatePieceTargets(thePieces[thePiece2.Key]);
											
                                            if (thePieces[thePiece2.Key].targets.Count > 0)
                                            {
                                                storeNeutralPos = new Coord(thePieces[thePiece2.Key].piecePosition.x,thePieces[thePiece2.Key].piecePosition.y);

                                                var aiTargets2 = new List<Target>(thePieces[thePiece2.Key].targets);
                                                foreach (var aiTarget2 in aiTargets2)
                                                {
                                                    ePieceValueScaled = 0;
                                                    aiNullPID = 0;
													
                                                    // A reply that captures one of our pieces costs that
                                                    // piece's AI value, and the piece goes off the board
                                                    // for the level-3 look.
                                                    if (aiTarget2.tType == 1 && thePieces[aiTarget2.tPieceID].piecePlayer == storeActivePlayer)
                                                    {
                                                        aiNullPID = aiTarget2.tPieceID;
                                                        ePieceValueScaled = thePieces[aiNullPID].aiPieceValue;
                                                        thePieces[aiNullPID].piecePosition = new Coord(-1,-1);
                                                    }

                                                    // Level 3 evaluator... look at our own replies
                                                    if (aiLevel>2)
                                                    {
                                                        // The replying piece is placed on its target and the
                                                        // arrays rebuilt, so our follow-up captures see the
                                                        // board after the reply.
                                                        thePieces[thePiece2.Key].piecePosition = new Coord(aiTarget2.tPos.x,aiTarget2.tPos.y);

                                                        rebuildBoardArrays();

                                                        // Highest AI value among other players' pieces that
                                                        // any of our pieces could capture after this reply.
                                                        float highestAiThreatValue = 0;
                                                        foreach (var thePiece3 in thePieces)
                                                        {
                                                            if (thePieces[thePiece3.Key].piecePosition.x >= 0)
                                                            {
                                                                // Reset for each piece, because activePlayer was
                                                                // switched to the opponent above.
                                                                activePlayer = storeActivePlayer;
                                                                if (thePieces[thePiece3.Key].piecePlayer == storeActivePlayer)
                                                                {

                                                                    updatePieceTargets(thePieces[thePiece3.Key]);

                                                                    if (thePieces[thePiece3.Key].targets.Count > 0)
                                                                    {
                                                                        foreach (var aiTarget3 in thePieces[thePiece3.Key].targets)
                                                                        {
                                                                            aiThreatValue = 0;
                                                                            aiThreatPID = 0;
																							
                                                                            if (aiTarget3.tType == 1)
                                                                            {
                                                                                aiThreatPID = aiTarget3.tPieceID;
                                                                                if (thePieces[aiThreatPID].piecePlayer != storeActivePlayer)
                                                                                {
                                                                                    aiThreatValue = thePieces[aiThreatPID].aiPieceValue;
																								
                                                                                    if (aiThreatValue > highestAiThreatValue)
                                                                                    {
                                                                                        highestAiThreatValue = aiThreatValue;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Example: capturing a piece worth 5, against a
                                                        // reply that takes our piece worth 3 and leaves us a
                                                        // best capture worth 4, scores 5 - 3 + 4 × 0.5 = 4;
                                                        // the lowest score over all replies is kept.
                                                        if (enemyMaxHit - ePieceValueScaled + highestAiThreatValue*0.5f < bRatingHit)
                                                        {
                                                            bRatingHit = enemyMaxHit - ePieceValueScaled + highestAiThreatValue*0.5f;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (enemyMaxHit - ePieceValueScaled < bRatingHit)
                                                        {
                                                            bRatingHit = enemyMaxHit - ePieceValueScaled;
                                                        }
                                                    }
                                                    // Our captured piece goes back to the cell the reply
                                                    // targeted, which is where it stood.
                                                    if (aiNullPID != 0)
                                                        thePieces[aiNullPID].piecePosition = new Coord(aiTarget2.tPos.x,aiTarget2.tPos.y);
                                                }
                                                // The replying piece goes back to the cell it held
                                                // before its targets were tried.
                                                thePieces[thePiece2.Key].piecePosition = new Coord(storeNeutralPos.x,storeNeutralPos.y);
                                            }
                                            activePlayer = storeActivePlayer;
											
                                            // Undoes both the rebuild done for the reply and the
                                            // targeting of this opponent piece.
                                            Buffer.BlockCopy(aiTempPlayer2, 0, aPlayer, 0, aPlayer.Length*2); // 2 == sizeof(Int16)
                                            Buffer.BlockCopy(aiTempPieceType2, 0, aPieceType, 0, aPieceType.Length*2);
                                            Buffer.BlockCopy(aiTempPieceID2, 0, aPieceID, 0, aPieceID.Length*2);
                                            Buffer.BlockCopy(aiTempCanAttack2, 0, aCanAttack, 0, aCanAttack.Length*2);

                                            kingPos[0] = aiTempKingPos2[0];
                                            kingPos[1] = aiTempKingPos2[1];
                                            kingPos[2] = aiTempKingPos2[2];
                                            kingPos[3] = aiTempKingPos2[3];
                                        }
								
                                    }
                                }
                                else
                                {
                                    // At level 1 the score is just the capture value, 0 for a
                                    // plain move.
                                    bRatingHit = enemyMaxHit;
                                }
								
                                // The enemy piece removed for scoring comes back before the check
                                // test, which removes the target's piece again by its ID.
                                if (tempPiece != 0)
                                    thePieces[tempPiece].piecePosition = new Coord(aTestPoint.x,aTestPoint.y);
								
                                storeNeutralPos = new Coord(thePieces[thePiece.Key].piecePosition.x,thePieces[thePiece.Key].piecePosition.y);
								
                                // For the check test any captured piece, whatever its owner, is
                                // taken off the board.
                                aiNullPID = aiTarget.tPieceID;
								
                                if (aiNullPID != 0)
                                    thePieces[aiNullPID].piecePosition = new Coord(-1,-1);
								
                                thePieces[thePiece.Key].piecePosition = new Coord(aiTarget.tPos.x,aiTarget.tPos.y);
							
                                rebuildBoardArrays();
									
                                Boolean aiIsCheck;
                                Boolean aiIsCheckM8;

                                aiIsCheck = false;
                                aiIsCheckM8 = false;
									
                                ChessPiece theChessPiece = thePieces[thePiece.Key];
                                // Tests each living opponent for check from the moved piece alone.
                                // The check counts as mate when that king then has no targets of
                                // its own; activePlayer is switched to the king's owner so the
                                // king's targets are computed for that player.
                                for (Int16 i = 0; i < 4; i++)
                                {
                                    if (i != storeActivePlayer && stillAlive[i])
                                    { // Don't run tests against the active player or eliminated players.

                                        if (testKingInCheckFrom(theChessPiece, i))
                                        {
                                            aiIsCheck = true;
                                            activePlayer = i;
										
                                            updatePieceTargets(thePieces[idForPieceAtPosition(kingPos[i])]);
										
                                            if (thePieces[idForPieceAtPosition(kingPos[i])].targets.Count == 0)
                                            {
                                                aiIsCheckM8 = true;
                                            }
										
                                            activePlayer = storeActivePlayer;
										} 
                                    }
                                }

                                thePieces[thePiece.Key].piecePosition = new Coord(storeNeutralPos.x,storeNeutralPos.y);
								
                                if (aiNullPID != 0)
                                {
                                    thePieces[aiNullPID].piecePosition = new Coord(aiTarget.tPos.x,aiTarget.tPos.y);
                                }

                                // Next(100) gives 0–99, so values 81–99, 19 chances in 100, let an
                                // equal-scoring quiet move replace the current best while no check
                                // or mate has been chosen.
                                Int16 aiRandomPick = (Int16)aiVaryTest.Next(100);
								
                                // On an equal score, a mate always wins, a check wins while no
                                // mate has been chosen, and a random pick wins only while neither
                                // has been chosen. checkRating and checkmateRating serve only as
                                // flags here.
                                if (bRatingHit > bestRating || (bRatingHit == bestRating && (aiRandomPick > 80 && checkRating == -999 && checkmateRating == -999 || aiIsCheck && checkmateRating == -999 || aiIsCheckM8)))
                                {
                                    // Targets whose captured piece is type 1 are never chosen; a
                                    // plain move has ID 0, for which typeForPiece returns 0.
                                    if (typeForPiece(aiTarget.tPieceID) != 1)
                                    {
                                        // Refuses to move the piece the AI moved last back to the
                                        // cell it came from, unless nothing has been chosen yet.
                                        if (aiMovePieceID == 0 || aiLastMovePiece[activePlayer] != thePiece.Key || aiLastMoveFrom[activePlayer].x != aiTarget.tPos.x || aiLastMoveFrom[activePlayer].y != aiTarget.tPos.y)
                                        {
                                            aiMovePieceID = thePiece.Key;
                                            aiMoveToPos = new Coord(aiTarget.tPos.x,aiTarget.tPos.y);
                                            aiWaypoint1 = new Coord(aiTarget.oPos.x,aiTarget.oPos.y);
                                            aiWaypoint2 = new Coord(0,0);
                                            aiMoveAttr = aiTarget.tAttr;
											
                                            bestRating = bRatingHit;

                                            if (aiIsCheck)
                                                checkRating = bRatingHit;
                                            if (aiIsCheckM8)
                                                checkmateRating = bRatingHit;
                                        }
                                    }
                                }
                            }
                        }
                        // The mover goes back to its start, and the first-level snapshot undoes
                        // every rebuild done while this piece was evaluated.
                        thePieces[thePiece.Key].piecePosition = new Coord(storePoint.x,storePoint.y);

                        // restore the board backing data
                        Buffer.BlockCopy(aiTempPlayer, 0, aPlayer, 0, aPlayer.Length*2); // 2 == sizeof(Int16)
                        Buffer.BlockCopy(aiTempPieceType, 0, aPieceType, 0, aPieceType.Length*2);
                        Buffer.BlockCopy(aiTempPieceID, 0, aPieceID, 0, aPieceID.Length*2);
                        Buffer.BlockCopy(aiTempCanAttack, 0, aCanAttack, 0, aCanAttack.Length*2);

                        kingPos[0] = aiTempKingPos[0];	
                        kingPos[1] = aiTempKingPos[1];
                        kingPos[2] = aiTempKingPos[2];
                        kingPos[3] = aiTempKingPos[3];
                    }
                }
				
            }
        }
		
        // aiHasMove runs whether or not a move was chosen; when none was, aiMovePieceID is still
        // 0.
        aiHasMove();
    }
    #endregion
}
