/*
 * Defines an attribute that carries a single public integer field, SortRank.
 */
using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig
{
	public class ScanCfgDataAttribute : Attribute
	{
		public int SortRank;
	}
}
