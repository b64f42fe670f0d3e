/*
 * Translates single characters between Unicode and the one-byte codes of the terminal display for
 * a chosen language pair. The constructor fills two tables once from the language string: code
 * point to byte, and byte to code point. mapToSeltavanJap and seltavanJapToUnicode only read these
 * tables. When a character is not listed they fall back to a plain byte cast, or to UTF-8 under
 * "zh-pt". A character comes back unchanged only if both directions hold matching entries.
 */
using System;
using System.Collections;
using System.Text;

namespace terminalCommunication {
	public class UniCodeMapper {
		/// <summary>
		/// Keyed by Unicode code point and valued by the terminal byte, both boxed as int; read by
		/// mapToSeltavanJap.
		/// </summary>
		private Hashtable codeUniMapSeltavan;
		/// <summary>
		/// The reverse direction, keyed by terminal byte and valued by code point; read by
		/// seltavanJapToUnicode.
		/// </summary>
		private Hashtable codeSeltavanMapUni;
		/// <summary>
		/// Kept so both mapping methods can switch to UTF-8 handling for "zh-pt".
		/// </summary>
		private string language = "";

		public UniCodeMapper(string language) {
			this.codeUniMapSeltavan = new Hashtable();
			this.codeSeltavanMapUni = new Hashtable();

			this.language = language;

			// Hashtable.Add throws on a duplicate key, so no case may list a key twice.
			switch(language) {
				// nur Sonderzeichen
				case "de-fr":
				// These pairs add no entries, so every character goes through the fallback paths.
				case "en-de":
				case "en-ee":		// estnisch
				case "en-fr":
				case "en-no":
				case "en-dk":
				case "it-es":
				case "nl-fr":
				case "se-fi":
				case "si-hr":
					break;
					
				case "en-jp":
					int count = 0x00a0;
					// Halfwidth forms 0xFF60..0xFF9F map onto 0xA0..0xDF, 64 entries, with count
					// running alongside the key, e.g. 0xFF61 becomes 0xA1.
					for (int codeUniMapSeltavankey = 0xFF60; codeUniMapSeltavankey <= 0xFF9F; ++codeUniMapSeltavankey,count++){
						this.codeUniMapSeltavan.Add(codeUniMapSeltavankey,count);
					}
					count = 0xFF60;
					// Rebuilds the same 64 pairs backwards, e.g. 0xA1 back to 0xFF61.
					for (int codeSeltavanMapUnikey = 0xa0; codeSeltavanMapUnikey <= 0xdf; ++codeSeltavanMapUnikey,count++){
						this.codeSeltavanMapUni.Add(codeSeltavanMapUnikey,count);
					}

					break;
				case "en-pl":
					// Eighteen fixed pairs, mirrored below; 0xD3 and 0xF3 map to themselves.
					this.codeUniMapSeltavan.Add(0x104,0xA5);
					this.codeUniMapSeltavan.Add(0x105,0xB9);
					this.codeUniMapSeltavan.Add(0x106,0xC6);
					this.codeUniMapSeltavan.Add(0x107,0xE6);
					this.codeUniMapSeltavan.Add(0x118,0xCA);
					this.codeUniMapSeltavan.Add(0x119,0xEA);
					this.codeUniMapSeltavan.Add(0x141,0xA3);
					this.codeUniMapSeltavan.Add(0x142,0xB3);
					this.codeUniMapSeltavan.Add(0x143,0xD1);
					this.codeUniMapSeltavan.Add(0x144,0xF1);
					this.codeUniMapSeltavan.Add(0xD3,0xD3);
					this.codeUniMapSeltavan.Add(0xF3,0xF3);
					this.codeUniMapSeltavan.Add(0x15A,0x8C);
					this.codeUniMapSeltavan.Add(0x15B,0x9C);
					this.codeUniMapSeltavan.Add(0x17B,0xAF);
					this.codeUniMapSeltavan.Add(0x17C,0xBF);
					this.codeUniMapSeltavan.Add(0x179,0x8F);
					this.codeUniMapSeltavan.Add(0x17A,0x9F);
					
					this.codeSeltavanMapUni.Add(0xa5,0x104);
					this.codeSeltavanMapUni.Add(0xb9,0x105);
					this.codeSeltavanMapUni.Add(0xc6,0x106);
					this.codeSeltavanMapUni.Add(0xe6,0x107);
					this.codeSeltavanMapUni.Add(0xca,0x118);
					this.codeSeltavanMapUni.Add(0xea,0x119);
					this.codeSeltavanMapUni.Add(0xa3,0x141);
					this.codeSeltavanMapUni.Add(0xb3,0x142);
					this.codeSeltavanMapUni.Add(0xd1,0x143);
					this.codeSeltavanMapUni.Add(0xf1,0x144);
					this.codeSeltavanMapUni.Add(0xd3,0xd3);
					this.codeSeltavanMapUni.Add(0xf3,0xf3);
					this.codeSeltavanMapUni.Add(0x8c,0x15A);
					this.codeSeltavanMapUni.Add(0x9c,0x15B);
					this.codeSeltavanMapUni.Add(0xaf,0x17B);
					this.codeSeltavanMapUni.Add(0xbf,0x17C);
					this.codeSeltavanMapUni.Add(0x8f,0x179);
					this.codeSeltavanMapUni.Add(0x9f,0x17A);
					
					break;
				case "en-lt":
					// Eighteen fixed pairs, mirrored below; the same code point can get a
					// different byte than under "en-pl", e.g. 0x104 is 0xC0 here and 0xA5 there.
					this.codeUniMapSeltavan.Add(0x17D,0xDE);
					this.codeUniMapSeltavan.Add(0x17E,0xFE);
					this.codeUniMapSeltavan.Add(0x160,0xD0);
					this.codeUniMapSeltavan.Add(0x161,0xF0);
					this.codeUniMapSeltavan.Add(0x172,0xD8);
					this.codeUniMapSeltavan.Add(0x173,0xF8);
					this.codeUniMapSeltavan.Add(0x104,0xC0);
					this.codeUniMapSeltavan.Add(0x105,0xE0);
					this.codeUniMapSeltavan.Add(0x12E,0xC1);
					this.codeUniMapSeltavan.Add(0x12F,0xE1);
					this.codeUniMapSeltavan.Add(0x10C,0xC8);
					this.codeUniMapSeltavan.Add(0x10D,0xE8);
					this.codeUniMapSeltavan.Add(0x116,0xCB);
					this.codeUniMapSeltavan.Add(0x117,0xEB);
					this.codeUniMapSeltavan.Add(0x16A,0xDB);
					this.codeUniMapSeltavan.Add(0x16B,0xFB);
					this.codeUniMapSeltavan.Add(0x118,0xC6);
					this.codeUniMapSeltavan.Add(0x119,0xE6);
					
					this.codeSeltavanMapUni.Add(0xde,0x17D);
					this.codeSeltavanMapUni.Add(0xfe,0x17E);
					this.codeSeltavanMapUni.Add(0xd0,0x160);
					this.codeSeltavanMapUni.Add(0xf0,0x161);
					this.codeSeltavanMapUni.Add(0xd8,0x172);
					this.codeSeltavanMapUni.Add(0xf8,0x173);
					this.codeSeltavanMapUni.Add(0xc0,0x104);
					this.codeSeltavanMapUni.Add(0xe0,0x105);
					this.codeSeltavanMapUni.Add(0xc1,0x12E);
					this.codeSeltavanMapUni.Add(0xe1,0x12F);
					this.codeSeltavanMapUni.Add(0xc8,0x10C);
					this.codeSeltavanMapUni.Add(0xe8,0x10D);
					this.codeSeltavanMapUni.Add(0xcb,0x116);
					this.codeSeltavanMapUni.Add(0xeb,0x117);
					this.codeSeltavanMapUni.Add(0xdb,0x16A);
					this.codeSeltavanMapUni.Add(0xfb,0x16B);
					this.codeSeltavanMapUni.Add(0xc6,0x118);
					this.codeSeltavanMapUni.Add(0xe6,0x119);
					break;
				case "en-ru":
					// Cyrillic 0x0410..0x044F (64 letters) maps linearly onto 0xC0..0xFF, e.g.
					// 0x0430 becomes 0xE0.
					int count1 = 0xC0;
					for (int codeUniMapSeltavankey1 = 0x0410; codeUniMapSeltavankey1 <= 0x044F; ++codeUniMapSeltavankey1,count1++){
						this.codeUniMapSeltavan.Add(codeUniMapSeltavankey1,count1);
					}
					count1 = 0x0410;
					for (int codeSeltavanMapUnikey1 = 0xc0; codeSeltavanMapUnikey1 <= 0xff; ++codeSeltavanMapUnikey1,count1++){
						this.codeSeltavanMapUni.Add(codeSeltavanMapUnikey1,count1);
					}
					break;
				
				case "zh-pt":
					int currentCodePointZhPt = 0x21;
					// Fullwidth forms 0xFF01..0xFF5E map onto printable ASCII 0x21..0x7E, 94
					// entries, e.g. 0xFF21 becomes 0x41.
					for (int unicodePoint = 0xFF01; unicodePoint <= 0xFF5E; ++unicodePoint)
					{
						this.codeUniMapSeltavan.Add(unicodePoint, currentCodePointZhPt);
						++currentCodePointZhPt;
					}

					// Code point 0x3164 is mapped to the space byte 0x20, and back below.
					this.codeUniMapSeltavan.Add(0x3164, 0x20);
						
					currentCodePointZhPt = 0xFF01;
					// Every printable ASCII byte maps back to its fullwidth form, so under "zh-pt"
					// a byte 0x41 read back becomes 0xFF21, not 'A'.
					for (int codeSeltavanMapUnikey1 = 0x21; codeSeltavanMapUnikey1 <= 0x7E; ++codeSeltavanMapUnikey1)
					{
						this.codeSeltavanMapUni.Add(codeSeltavanMapUnikey1,currentCodePointZhPt);
						++currentCodePointZhPt;
					}
					this.codeSeltavanMapUni.Add(0x20, 0x3164);

					break;
				case "de":
				default:
					break;
			}
		}

		#region mapping functions
		/// <summary>
		/// Mapping the characters to a seltavan representation
		/// </summary>
		public byte[] mapToSeltavanJap(char toMapChar) {
			// Returns one byte for table hits and for anything without a mapping, but several
			// UTF-8 bytes for unmapped zh-pt characters; callers must handle a variable length.
			// 0x80 itself takes the plain path, as do all ASCII characters.
			if(toMapChar > 0x80 ) {
				if(this.codeUniMapSeltavan.ContainsKey((int) toMapChar)) {
					byte[] seltavanUniCode = new byte[1];
					seltavanUniCode[0] = Convert.ToByte(this.codeUniMapSeltavan[(int)toMapChar]);
					return seltavanUniCode;
				}
				// Under "zh-pt" an unlisted character is re-encoded from UTF-16 to UTF-8, giving
				// two bytes up to 0x7FF and three above, e.g. 0x00E9 gives 0xC3 0xA9.
				if ( language.Equals( "zh-pt" )) {
					Encoding unicode = Encoding.Unicode;
					Encoding utf8 = Encoding.UTF8;
					byte[] charToMap = unicode.GetBytes(toMapChar.ToString());
					byte[] utf8ToCheck = Encoding.Convert(unicode,utf8, charToMap );
					return utf8ToCheck;
				}
				// Other languages keep only the low byte of an unlisted character, e.g. 0x141
				// becomes 0x41.
				byte[] noHandlePossible = new byte[1];
				noHandlePossible[0] = (byte)toMapChar;
				return noHandlePossible;

			} else {
				byte[] standardCode = new byte[1];
				standardCode[0] = (byte) toMapChar;
				return standardCode;
			}


		}
		/// <summary>
		/// character offset interpretation
		/// </summary>
		/// <param name="toMapUnicode">character to be converted</param>
		/// <returns>unicode-characters</returns>
		public char seltavanJapToUnicode(byte[] toMapUnicode) {

			// Check for 2 Byte Unicode Code Points
			if ( toMapUnicode[0] < 0x80 && language.Equals( "zh-pt" ) 
				&& codeSeltavanMapUni.ContainsKey((int)toMapUnicode[0])) {
				// Only "zh-pt" fills its reverse table below 0x80, so this turns e.g. 0x41 into
				// 0xFF21. An empty array fails at toMapUnicode[0] before any check.
				return Convert.ToChar(codeSeltavanMapUni[(int)toMapUnicode[0]]);
			}

			// check if the unicode value is over 128 or the length is over 1 = character offset
			if (toMapUnicode[0] > 0x80 || (toMapUnicode.Length > 1)) {

				// The lookup uses only the first byte, e.g. 0xE0 under "en-ru" gives 0x0430; the
				// other bytes matter only in the UTF-8 branch.
				if(this.codeSeltavanMapUni.ContainsKey((int)toMapUnicode[0])) {
					return Convert.ToChar(codeSeltavanMapUni[(int)toMapUnicode[0]]);
				}
				else if ( language.Equals( "zh-pt" )) {
					// Decodes the bytes as UTF-8 and returns the first UTF-16 char, e.g. 0xC3 0xA9
					// gives 0x00E9.
					Encoding unicode = Encoding.Unicode;
					Encoding utf8 = Encoding.UTF8;
					byte[] charToMap = (byte[]) toMapUnicode.Clone();
					byte[] utf8ToCheck = Encoding.Convert(utf8,unicode, charToMap );
					return unicode.GetChars(utf8ToCheck)[0];

				}
				else return Convert.ToChar(toMapUnicode[0]);
			}else {
				// A single byte of 0x80 or less that falls outside the "zh-pt" table becomes the
				// char with the same value.
				return Convert.ToChar(toMapUnicode[0]);
			}

		}
		#endregion
	}
}
