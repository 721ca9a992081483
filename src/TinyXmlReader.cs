using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Forward-only: each Read moves to the next tag and sets tagName, isOpeningTag and content.
/// </summary>
public class TinyXmlReader
{
	/// <summary>
	/// If true, then the latest tag was an opening tag,
	/// else it is false.
	/// </summary>
	public bool isOpeningTag;

	/// <summary>
	/// If isOpeningTag is false, then this variable is always string.Empty.
	/// </summary>
	public string tagName = string.Empty;
	
	public string content = string.Empty;
	private string xmlString = string.Empty;
	private int idx;

	public TinyXmlReader(string newXmlString)
	{
		xmlString = newXmlString;
	}
	
	private int IndexOf(char _c, int _i)
	{
		for(int a = _i; a < xmlString.Length;a++)
		{
			if(xmlString[a] == _c)
				return a;
		}
		return -1;
	}

	/// <summary>
	/// Jumps to the next tag.
	/// Returns:    true,   if there any new tags
	///             false,  if there were no new tags
	///				   and the xmlString ended.
	/// </summary>
	public bool Read()
	{
		bool isCommentTag;
		do
		{
			if(idx > -1)
				idx = xmlString.IndexOf("<", idx);
			if(idx == -1)
				return false;
			idx++;
			// Only "!--" right after '<' counts, and such a comment is skipped whole.
			int i1 = xmlString.IndexOf("!--", idx, Mathf.Min(3, xmlString.Length - idx));
			
			if(i1 != -1)
			{
				int i2 = xmlString.IndexOf("-->", idx+3);
				if (i2 == -1)
					return false;
				isCommentTag = true;
				idx = i2+3;
			}
			else
			{
				isCommentTag = false;
			}
		}
		while (isCommentTag);
		
		int idx2 = IndexOf('>', idx);
		int idx3 = IndexOf(' ', idx);
		
		// The name ends at a space or '>': "<spell id=1>" gives "spell".
		if (idx3 == -1 || idx2 < idx3)
			idx3 = idx2;
		
		if(idx2 == -1)
			return false;
		
		tagName = xmlString.Substring(idx, idx3-idx);
		idx = idx2;

		if(tagName.StartsWith("/"))
		{
			isOpeningTag = false;
			tagName = tagName.Remove(0, 1);
		}
		else
		{
			isOpeningTag = true;
		}
		
		if(isOpeningTag)
		{
			int end = xmlString.IndexOf("<", idx);
			if(end == -1)
				return false;
			// "<name> Star </name>" gives "Star"; closing tags keep the old content.
			content = xmlString.Substring(idx+1, end - idx - 1);
			content = content.Trim();
		}
		return true;
	}
	
	/// <summary>
	/// Returns false at the closing tag named endingTag, which ends a loop over that element's
	/// children.
	/// </summary>
	public bool Read(string endingTag)
	{
		bool retVal = Read();
		if(tagName == endingTag && !isOpeningTag)
			retVal = false;
		return retVal;
	}
}
