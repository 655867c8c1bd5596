/*
 * Loads piece definitions from the PiecesDefs XML resource into a dictionary keyed by piece code,
 * then serves them and their move lists. The static constructor runs before PieceDefs is first
 * used. It turns each child of the root element into a PieceDef and turns each move text into a
 * coordinate list through addCoords. arrayTypeForPiece picks the opening, general or attack list
 * for a piece and falls back to the general list.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fields whose XML element is absent keep their defaults, so a move list can stay null.
/// </summary>
public class PieceDef
{
	public short code;
	public string name;
	public List<Coord> oMoves;
	public List<Coord> gMoves;
	public List<Coord> aMoves;
	public bool isLeaper;
	public short pointValue;
	public short aiPointValue;
	public bool canPromote;
	public short canUseCastle;
	public bool canUseChaos;
}



public sealed class PieceDefs
{
    static PieceDefs() {
    	instance = new PieceDefs();
      	pieces = new Dictionary<short,PieceDef>();
		
		Debug.Log("Initializing Piece Defs");
		
		// If the resource is missing, reading text from the null result throws, and the type
		// initializer fails.
		TextAsset textAsset = (TextAsset) Resources.Load("PiecesDefs");
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(textAsset.text);
		
		XmlNodeList nodes = xmlDoc.DocumentElement.ChildNodes;
		{
			foreach(XmlNode node in nodes)
			{
				PieceDef curPiece=new PieceDef();
				// Child elements with unknown names fall to the default case and are ignored.
				foreach(XmlNode child in node)
				{
					switch (child.Name)
					{
						case "code":
							curPiece.code=Int16.Parse(child.InnerText);
							break;
						case "name":
							curPiece.name=child.InnerText;
							break;
						case "pointval":
							curPiece.pointValue=Int16.Parse(child.InnerText);
							break;
						case "aipointval":
							curPiece.aiPointValue=Int16.Parse(child.InnerText);
							break;
						case "isleaper":
							curPiece.isLeaper=Boolean.Parse(child.InnerText);
							break;
						case "openingmoves":
							curPiece.oMoves=PieceDefs.addCoords(child.InnerText);
							break;
						case "generalmoves":
							curPiece.gMoves=PieceDefs.addCoords(child.InnerText);
							break;
						case "attackmoves":
							curPiece.aMoves=PieceDefs.addCoords(child.InnerText);
							break;
						case "canpromote":
							curPiece.canPromote=Boolean.Parse(child.InnerText);
							break;
						case "canentercastle":
							curPiece.canUseCastle=Int16.Parse(child.InnerText);
							break;
						case "canusechaos":
							curPiece.canUseChaos=Boolean.Parse(child.InnerText);
							break;
						default:
							break;
					}
				}
				// A later node with the same code replaces an earlier one, and a node with no code
				// element is stored under code 0.
				pieces[curPiece.code]=curPiece;
			}
		}
	}
	
	static readonly PieceDefs instance;
	static Dictionary<short,PieceDef> pieces;
	static Dictionary<string, int> ai;

	PieceDefs() {
	
	}
	
	/// <summary>
	/// A code that was not loaded throws KeyNotFoundException.
	/// </summary>
	public PieceDef getPieceDef(short pieceCode)
	{
		return pieces[pieceCode];
	}
	
	/// <summary>
	/// Parses each "(x,y)" pair in order and removes it so the next search finds the following
	/// pair. Example: "(1,0)(2,-1)" yields (1,0), leaves "(2,-1)" and yields (2,-1); then no "("
	/// remains and the loop ends. Text between pairs must not contain a comma, because the search
	/// takes the first comma in the remaining text.
	/// </summary>
	static List<Coord> addCoords(String inString)
	{
		int open_paren;
		int comma;
		int end_paren;
		List<Coord> retList=new List<Coord>();
		do
		{
			Coord curCoord;
			open_paren=inString.IndexOf("(");
			comma=inString.IndexOf(",");
			end_paren=inString.IndexOf(")");
			if(open_paren>=0)
			{
				curCoord=new Coord(Int16.Parse(inString.Substring(open_paren+1,comma-(open_paren+1))),Int16.Parse(inString.Substring(comma+1,end_paren-(comma+1))));
				retList.Add(curCoord);
				inString=inString.Remove(open_paren,end_paren-open_paren+1);
			}
		}
		while(open_paren>=0);
		
		return retList;
	}

	/// <summary>
	/// arrayType 0 gives the opening moves and 2 gives the attack moves, each falling back to the
	/// general moves when its list is empty. Type 1 and any other value give the general moves.
	/// </summary>
	public List<Coord> arrayTypeForPiece(short arrayType, short pieceCode)
	{
		switch (arrayType)
		{
		case 0:
			if(pieces[pieceCode].oMoves.Count==0)
			{
				return pieces[pieceCode].gMoves;
			}
			return pieces[pieceCode].oMoves;
		case 1:
			return pieces[pieceCode].gMoves;
		case 2:
			if (pieces[pieceCode].aMoves.Count==0)
			{
				return pieces[pieceCode].gMoves;
			}
			return pieces[pieceCode].aMoves;
		default:
			return pieces[pieceCode].gMoves;
		}
	}

	public static PieceDefs Instance
	{
    	get
    	{
			return instance;
		}
	}

}
