/*
 * Eight serializable highlight styles: transparent, two accents, three grays, red and green.
 */
using System;

namespace NLClientApp.Activity
{
	[Serializable]
	public enum ValHighlighterType
	{
		Transparent,
		Accent1,
		Accent2,
		Gray,
		GrayHigh,
		GrayLow,
		Red,
		Green,
	}
}
