/*
 * Turns an ID3v1 genre number into its display name by indexing one static table, through the
 * single static method getGenre. A name's position in the table is its number, so entries can't be
 * reordered, inserted or removed without changing what existing numbers mean. Nothing writes to
 * the table after it is built.
 */
using System;

namespace rentevex
{
	/// <summary>
	/// ID3v1 genre numbers (0..79 standard, 80..147 Winamp extensions).
	/// </summary>
	public class Id3Genre
	{
		/// <summary>
		/// 148 names, eight to a source row, so row r (counting from 0) holds numbers 8r to 8r+7:
		/// index 16 is Reggae, 17 Rock, and 147 Synthpop is the last.
		/// </summary>
		private static string[] genres = new string[] {
			"Blues", "Classic Rock", "Country", "Dance", "Disco", "Funk", "Grunge", "Hip-Hop",
			"Jazz", "Metal", "New Age", "Oldies", "Other", "Pop", "R&B", "Rap",
			"Reggae", "Rock", "Techno", "Industrial", "Alternative", "Ska", "Death Metal", "Pranks",
			"Soundtrack", "Euro-Techno", "Ambient", "Trip-Hop", "Vocal", "Jazz+Funk", "Fusion", "Trance",
			"Classical", "Instrumental", "Acid", "House", "Game", "Sound Clip", "Gospel", "Noise",
			"AlternRock", "Bass", "Soul", "Punk", "Space", "Meditative", "Instrumental Pop", "Instrumental Rock",
			"Ethnic", "Gothic", "Darkwave", "Techno-Industrial", "Electronic", "Pop-Folk", "Eurodance", "Dream",
			"Southern Rock", "Comedy", "Cult", "Gangsta", "Top 40", "Christian Rap", "Pop/Funk", "Jungle",
			"Native American", "Cabaret", "New Wave", "Psychadelic", "Rave", "Showtunes", "Trailer", "Lo-Fi",
			"Tribal", "Acid Punk", "Acid Jazz", "Polka", "Retro", "Musical", "Rock & Roll", "Hard Rock",
			"Folk", "Folk-Rock", "National Folk", "Swing", "Fast Fusion", "Bebob", "Latin", "Revival",
			"Celtic", "Bluegrass", "Avantgarde", "Gothic Rock", "Progressive Rock", "Psychedelic Rock", "Symphonic Rock", "Slow Rock",
			"Big Band", "Chorus", "Easy Listening", "Acoustic", "Humour", "Speech", "Chanson", "Opera",
			"Chamber Music", "Sonata", "Symphony", "Booty Bass", "Primus", "Porn Groove", "Satire", "Slow Jam",
			"Club", "Tango", "Samba", "Folklore", "Ballad", "Power Ballad", "Rhythmic Soul", "Freestyle",
			"Duet", "Punk Rock", "Drum Solo", "A capella", "Euro-House", "Dance Hall", "Goa", "Drum & Bass",
			"Club-House", "Hardcore", "Terror", "Indie", "BritPop", "Negerpunk", "Polsk Punk", "Beat",
			"Christian Gangsta Rap", "Heavy Metal", "Black Metal", "Crossover", "Contemporary Christian", "Christian Rock", "Merengue", "Salsa",
			"Thrash Metal", "Anime", "JPop", "Synthpop" };

		/// <summary>
		/// The genre's name, or "" for -1 and numbers outside the table.
		/// </summary>
		public static string getGenre(int id)
		{
			// Both ends are checked, so any negative number and anything from 148 up return the
			// empty string instead of throwing IndexOutOfRangeException.
			if (id < 0 || id >= genres.Length)
				return "";
			return genres[id];
		}
	}
}
