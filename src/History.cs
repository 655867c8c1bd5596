/*
 * Records one game event as a flat set of short, coordinate and flag fields, and converts it to
 * and from a fixed-width string of 50 characters. histToStr writes the fields in a fixed order and
 * width, and stringToHist reads them back at matching offsets, so a change to a field's width or
 * order must be made in both methods.
 */
using System;
using UnityEngine;

[System.Serializable]
public class History {
	/// <summary>
	/// Each value is written as a single digit, so no more than ten kinds can round-trip through
	/// the string.
	/// </summary>
	public enum historyType : short {
		kPieceMove=0,
		kAddToGraveyard=1,
		kChangePiece=2,
		kChangeScore=3,
		kChangeMatchPoints=4,
		kKingInCheck=5,
	
	}
	
	public short turn;
	public short player;
	public historyType histType;
	public short pieceID;
	public short value1;
	public short value2;
	public Coord fromPos;
	public Coord toPos;
	public Coord waypoint1;
	public Coord waypoint2;
	public short fromVal;
	public short toVal;
	public short fromVal2;
	public short toVal2;
	public bool fromBool;
	public bool toBool;
	
	public History() {

	}
	
	public string histToStr() {
		// Every field must fit its width (turn up to 999, coords -9 to 99, values -999 to 9999): a
		// negative value keeps the width with its minus sign, as off-board (-1) coords and "no
		// player" (-1) values need. Otherwise stringToHist misreads the fields that follow.
		string retStr=turn.ToString("000")+player.ToString("0")+((short)histType).ToString("0")+pieceID.ToString("000")+
			value1.ToString("0000;-000")+value2.ToString("0000;-000")+fromPos.x.ToString("00;-0")+fromPos.y.ToString("00;-0");
		retStr=retStr+toPos.x.ToString("00;-0")+toPos.y.ToString("00;-0")+waypoint1.x.ToString("00;-0")+waypoint1.y.ToString("00;-0")+
			waypoint2.x.ToString("00;-0")+waypoint2.y.ToString("00;-0");
		retStr=retStr+fromVal.ToString("0000;-000")+toVal.ToString("0000;-000")+fromVal2.ToString("0000;-000")+toVal2.ToString("0000;-000");
		if(fromBool) {
			retStr=retStr+"1";
		} else {
			retStr=retStr+"0";
		}
		if(toBool) {
			retStr=retStr+"1";
		} else {
			retStr=retStr+"0";
		}
		return retStr;
	}
	
	/// <summary>
	/// Reads the string at fixed offsets: turn 0-2, player 3, type 4, piece 5-7, value1 and value2
	/// as four characters each from 8, four coords as two characters per axis from 16, four values
	/// as four characters each from 32, and flags at 48 and 49. A shorter string makes Substring
	/// throw, and a field with a non-numeric character makes short.Parse throw.
	/// </summary>
	public void stringToHist(string rStr) {
		turn=short.Parse(rStr.Substring(0,3));
		player=short.Parse(rStr.Substring(3,1));
		histType=(History.historyType)(short.Parse(rStr.Substring(4,1)));
		pieceID=short.Parse(rStr.Substring(5,3));
		// Example: a value1 of -5 was written as "-005", which short.Parse reads back as -5.
		value1=short.Parse(rStr.Substring(8,4));
		value2=short.Parse(rStr.Substring(12,4));
		fromPos=new Coord(short.Parse(rStr.Substring(16,2)),short.Parse(rStr.Substring(18,2)));
		toPos=new Coord(short.Parse(rStr.Substring(20,2)),short.Parse(rStr.Substring(22,2)));
		waypoint1=new Coord(short.Parse(rStr.Substring(24,2)),short.Parse(rStr.Substring(26,2)));
		waypoint2=new Coord(short.Parse(rStr.Substring(28,2)),short.Parse(rStr.Substring(30,2)));
		fromVal=short.Parse(rStr.Substring(32,4));
		toVal=short.Parse(rStr.Substring(36,4));
		fromVal2=short.Parse(rStr.Substring(40,4));
		toVal2=short.Parse(rStr.Substring(44,4));
		// Any character other than "1" reads as false.
		if(rStr.Substring(48,1)=="1") {
			fromBool=true;
		} else {
			fromBool=false;
		}
		if(rStr.Substring(49,1)=="1") {
			toBool=true;
		} else {
			toBool=false;
		}
	}
}
