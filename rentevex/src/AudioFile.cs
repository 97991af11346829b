/*
 * Reads the tag metadata of one audio file into public fields. The constructor picks a reader by
 * the path's suffix: APE tag footers for APE, Vorbis comments for OGG and FLAC, Windows Shell
 * detail columns for WMA, and ID3v1 plus ID3v2 for everything else. The readers fall back on one
 * another: the APE and Vorbis readers hand ID3-looking files to readID3v1Tags, and when no tag is
 * found setAlubumInfoByPath fills empty fields from the folder names above the file. ID3v2 text
 * frames go through getContents, which reads the frame's encoding byte, picks a decoder with
 * GetEncoding and inflates compressed frames with DeCompress. All readers share the fields as
 * state, so a later reader overwrites earlier values, while the path fallback only fills fields
 * that are still empty.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Resources;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.GZip;

using Shell32;
using rentevex;

/// <summary>
/// One instance holds the tags of one file. The FileInfo constructor fills it straight away, while
/// the parameterless one leaves every field at its default.
/// </summary>
public class AudioFile
{
    public int album;
    /// <summary>
    /// Full path of the file; each reader that parses bytes opens its own stream from it.
    /// </summary>
    public string location;
    /// <summary>
    /// File offset where embedded picture data from an APIC frame begins, with endpos one past its
    /// last byte; both stay -1 when no picture frame was read.
    /// </summary>
    public long startpos = -1;
    public long endpos = -1;
    public string filename = "";
    public string albumName = "";
    public string title = "";
    public string artist = "";
    public string year = "";
    public string comment = "";
    public string genre = "";
    public bool hasID3Tag = false;
    /// <summary>
    /// Raw track text as found in the tag, e.g. "3/12" or "5"; read it through GetTrackString.
    /// </summary>
    private string id3TrackNumber = "";
    /// <summary>
    /// Numeric genre index from an ID3 tag, or -1 when none or out of range.
    /// </summary>
    public int id3Genre = -1;
    public string composer = "";
    public string lyricist = "";
    public string albumsort = "";
    public string performersort = "";
    public string titlesort = "";
    public string originalartist = "";
    public string originalyear = "";
    public string mood = "";

    public AudioFile()
    {
    }

    /// <summary>
    /// Turns the raw track text into a plain positive number: "07" gives "7" and "3/12" gives "3",
    /// taken from the part before the slash. Text that does not parse, zero or a negative number
    /// give an empty string.
    /// </summary>
    public string GetTrackString()
    {
        string tracknr = "";
        int finalint = -1;
        try
        {
            if (id3TrackNumber.IndexOf("/") == -1)
                finalint = Int32.Parse(id3TrackNumber);
            else
            {
                string[] splitarray = id3TrackNumber.Split('/');
                finalint = Int32.Parse(splitarray[0]);
            }
        }
        catch (Exception e1)
        {
        }
        // A parse failure is swallowed above and leaves finalint at -1, so it lands here together
        // with zero and negatives.
        if (finalint > 0)
            tracknr = "" + finalint;
        else
            tracknr = "";
        return tracknr;
    }

    public AudioFile(FileInfo fi)
    {
        location = fi.FullName;
        filename = fi.Name;
        // Matches on the upper-cased end of the full path, without the dot, so "song.ape" and
        // "SONG.APE" both reach readApeTagV2. Any other suffix, MP3 included, goes to the ID3
        // reader.
        if (location.ToUpper().EndsWith("APE"))
        {
            readApeTagV2();
        }
        else
            if (location.ToUpper().EndsWith("OGG") || location.ToUpper().EndsWith("FLAC"))
            {
                readVorbis();
            }
            else if (location.ToUpper().EndsWith("WMA"))
            {
                readWMATags();
            }
            else
            {
                readID3v1Tags();
            }

        // Last-resort title is the file name with its extension text removed, e.g. "intro.mp3"
        // gives "intro". Replace drops every occurrence of that text in the name.
        if (title == "")
        {
            title = fi.Name.Replace(fi.Extension, "");
        }
    }

    public override string ToString()
    {
        return location;
    }

    /// <summary>
    /// Replaces every control character, nulls and tabs included, with a space, so the string keeps
    /// its length; e.g. "A\tB" becomes "A B".
    /// </summary>
    public string removeNull(string input)
    {
        char[] carray = input.ToCharArray();
        for (int i = 0; i < carray.Length; i++)
        {
            char cc = carray[i];
            if (Char.IsControl(cc))
                carray[i] = ' ';
        }
        return new string(carray);
    }

    /// <summary>
    /// Inflates the compressed frame bytes through SharpZipLib's InflaterInputStream into memory
    /// and returns them. On any exception it shows the exception text in a message box and returns
    /// null.
    /// </summary>
    private static byte[] DeCompress(byte[] bytInput)
    {
        InflaterInputStream OurInputStream =
            new InflaterInputStream(new MemoryStream(bytInput));

        MemoryStream bytDcData = new MemoryStream();

        try
        {
            OurInputStream.CopyTo(bytDcData);
            OurInputStream.Close();
            return bytDcData.ToArray();
        }
        catch (Exception e1)
        {
            MessageBox.Show(e1.ToString());
            return null;
        }
    }

    /// <summary>
    /// Reads the body of one ID3v2 text frame from the stream's current position and returns it as
    /// a string; fs is the frame size from the frame header. The first body byte selects the text
    /// encoding and the rest is decoded. A leading byte order mark is dropped and nulls are
    /// stripped.
    /// </summary>
    public string getContents(FileStream oFileStream, int fs, bool compressed)
    {
        if (compressed)
        {
            // Compressed bodies start with a 4-byte big-endian length of the inflated data, which
            // is read here before the compressed bytes.
            byte[] dataArray1 = new byte[4];
            oFileStream.Read(dataArray1, 0, 4);
            int len = Convert.ToInt32((uint)dataArray1[0] << 24 | (uint)dataArray1[1] << 16 | (uint)dataArray1[2] << 8 | (uint)dataArray1[3]);
            int len2 = fs;
            // Clamps the read to what is left in the file, e.g. fs 100 with 30 bytes left reads
            // 30.
            long remaining = oFileStream.Length - oFileStream.Position;
            if (len2 > remaining)
                len2 = (int)Math.Max(0, remaining);
            byte[] btr = new byte[len2];
            oFileStream.Read(btr, 0, len2);
            byte[] bytedata = DeCompress(btr);
            // Once the body is inflated, the encoding byte is the first inflated byte, so decoding
            // starts at index 1.
            int bb0 = (int)bytedata[0];
            Encoding encode = GetEncoding(bb0);
            // UTF-16 text starts with its byte order mark
            if (bb0 == 1 && bytedata.Length > 2 && bytedata[1] == 0xFE && bytedata[2] == 0xFF)
                encode = Encoding.BigEndianUnicode;
            string ddd = encode.GetString(bytedata, 1, bytedata.Length - 1).TrimStart('\uFEFF');
            // In this branch nulls are removed only when the text ends with one. The uncompressed
            // branch below always cuts at the first null.
            if (ddd.EndsWith("\0"))
                ddd = ddd.Replace("\0", "");
            return ddd;
        }
        else
        {
            string ddd = "";
            // Uncompressed bodies are one encoding byte followed by fs - 1 bytes of text; e.g. fs
            // 6 with encoding 0 and "Hello" reads five bytes after the encoding byte.
            int bb0 = oFileStream.ReadByte();
            Encoding encode = GetEncoding(bb0);
            int len2 = fs - 1;
            long remaining = oFileStream.Length - oFileStream.Position;
            if (len2 > remaining)
                len2 = (int)Math.Max(0, remaining);
            // A frame size of 1 or less, or no bytes left in the file, returns an empty string.
            if (len2 > 0)
            {
                byte[] btr = new byte[len2];
                oFileStream.Read(btr, 0, len2);
                // UTF-16 text starts with its byte order mark
                if (bb0 == 1 && len2 > 1 && btr[0] == 0xFE && btr[1] == 0xFF)
                    encode = Encoding.BigEndianUnicode;
                ddd = encode.GetString(btr, 0, btr.Length).TrimStart('\uFEFF');

                // Cuts at the first null, so "A\0B" yields "A". This also drops a terminator and
                // any padding after it.
                int idx = ddd.IndexOf("\0");
                if (idx != -1)
                    ddd = ddd.Substring(0, idx);
                ddd = ddd.Replace("\0", "");	// remove null byte
            }
            return ddd;
        }
    }

    /// <summary>
    /// Maps the ID3v2 text-encoding byte. 0 gives the platform default encoding and 1 gives UTF-16,
    /// which is little-endian unless getContents sees a big-endian byte order mark. 2 gives
    /// UTF-16BE, and 3 or any other value gives UTF-8.
    /// </summary>
    public static Encoding GetEncoding(int encodingbyte)
    {
        Encoding encoding = Encoding.UTF8;
        if (encodingbyte == 0)
        {
            encoding = Encoding.Default;
        }
        else if (encodingbyte == 1)
        {
            encoding = Encoding.GetEncoding("UTF-16");
        }
        else if (encodingbyte == 2)
        {
            encoding = Encoding.GetEncoding("UTF-16BE");
        }
        else if (encodingbyte == 3)
        {
            encoding = Encoding.GetEncoding("UTF-8");
        }

        return encoding;
    }

    /// <summary>
    /// Reads an APE tag from the 32-byte footer at the end of the file; files of 200 bytes or less
    /// are left untouched. Without the APETAGEX footer the file goes to readID3v1Tags and, if that
    /// leaves no title, to the path fallback.
    /// </summary>
    public void readApeTagV2()
    {
        FileStream oFileStream1;
        oFileStream1 = new FileStream(location, FileMode.Open, FileAccess.Read);
        if (oFileStream1.Length > 200)
        {
            int size = 32;
            byte[] dataArray = new byte[size];
            // The footer starts with the 8-byte preamble. BitConverter then reads the version at
            // offset 8, the tag size at 12 and the item count at 16.
            oFileStream1.Seek(-32, SeekOrigin.End);
            oFileStream1.Read(dataArray, 0, 32);
            Encoding encode = new ASCIIEncoding();
            string strData = encode.GetString(dataArray);
            Encoding encode2 = new UTF8Encoding();
            if (strData.StartsWith("APETAGEX"))
            {
                // hasID3Tag marks any found tag, APE ones included.
                hasID3Tag = true;
                int version = System.BitConverter.ToInt32(dataArray, 8);
                // Only versions 1000 and 2000 are parsed; other versions leave the fields as they
                // are while hasID3Tag stays true.
                if (version == 1000 || version == 2000)
                {
                    int apesize = System.BitConverter.ToInt32(dataArray, 12);
                    int itemcount = System.BitConverter.ToInt32(dataArray, 16);
                    // The tag size counts the items plus this footer, so seeking back that far
                    // from the end lands on the first item. A size that is not positive or is
                    // larger than the file becomes an empty buffer, and then no items are read.
                    if (apesize <= 0 || apesize > oFileStream1.Length)
                        apesize = 0;
                    byte[] dataArray2 = new byte[apesize];
                    oFileStream1.Seek(-1 * apesize, SeekOrigin.End);
                    oFileStream1.Read(dataArray2, 0, apesize);
                    int index = 0;
                    for (int i = 0; i < itemcount; i++)
                    {
                        // Each item holds a 4-byte value size, 4 bytes of flags skipped by the
                        // index step below, a null-terminated ASCII key and a UTF-8 value. E.g.
                        // key "Title" with value "Hello" moves index on by 8 + 6 + 5 = 19. A
                        // truncated item header stops the walk.
                        if (index + 8 > dataArray2.Length)
                            break;
                        int itemsize = System.BitConverter.ToInt32(dataArray2, index);
                        index += 8;

                        string itemname = "";
                        // Builds the key one byte at a time until its null terminator or the end
                        // of the buffer.
                        while (index < dataArray2.Length)
                        {
                            byte[] btr = new byte[1];
                            btr[0] = dataArray2[index];
                            String blah = encode.GetString(btr);
                            index += 1;
                            if (blah == "\0")
                                break;
                            itemname += blah;
                        }

                        // A negative value size, or one running past the buffer, ends parsing and
                        // keeps the items already read.
                        if (itemsize < 0 || itemsize > dataArray2.Length - index)
                            break;

                        string itemvalue = "";
                        itemvalue = encode2.GetString(dataArray2, index, itemsize);
                        itemvalue = itemvalue.Replace("\0", "");
                        index += itemsize;
                        // Keys are compared upper-cased, so "Album" and "ALBUM" both match. An
                        // unknown key is skipped, since index has already passed its value.
                        itemname = itemname.ToUpper();
                        if (itemname == "ALBUM")
                            albumName = itemvalue;
                        else
                            if (itemname == "ARTIST")
                                artist = itemvalue;
                            else
                                if (itemname == "TRACK")
                                {
                                    // Dots are stripped before GetTrackString parses the value,
                                    // e.g. "5." becomes "5".
                                    itemvalue = itemvalue.Replace(".", "");
                                    id3TrackNumber = itemvalue;
                                }
                                else
                                    if (itemname == "TITLE")
                                        title = itemvalue;
                                    else
                                        if (itemname == "GENRE")
                                            genre = itemvalue;
                                        else
                                            if (itemname == "YEAR")
                                                year = itemvalue;
                    }
                }
            }
            else
            {
                // Not an APE tag: the ID3 reader is tried next, and the folder names fill in if it
                // leaves no title.
                readID3v1Tags();
                if (title == "")
                    setAlubumInfoByPath(filename);
            }
        }
        oFileStream1.Close();
    }

    public void readWMATags()
    {
        Shell32.Shell shell = new Shell32.Shell();
        // Splits at the last slash or backslash: "D:\Music\a.wma" gives the folder "D:\Music" and
        // the name "a.wma".
        string shortname = location.Substring(location.LastIndexOfAny(new char[]{'/','\\'}) + 1);
        string outer = location.Substring(0, location.LastIndexOfAny(new char[]{'/','\\'}));
        Folder folder = shell.NameSpace(outer);
        FolderItem folderitem = folder.ParseName(shortname);
        // If the shell yields no item, no field changes. An exception inside the block keeps
        // whatever fields were already set.
        if (folderitem != null)
        {
            try
            {
                artist = folder.GetDetailsOf(folderitem, 16);
                //Contributing Artists

                albumName = folder.GetDetailsOf(folderitem, 17);
                //Album

                year = folder.GetDetailsOf(folderitem, 18);
                //Year

                id3TrackNumber = folder.GetDetailsOf(folderitem, 19);
                //Track Nr

                genre = folder.GetDetailsOf(folderitem, 20);
                //Genre

                comment = folder.GetDetailsOf(folderitem, 14);

                title = folder.GetDetailsOf(folderitem, 10);
                //Title
            }
            catch (Exception e1)
            {
            }
        }
        folderitem = null;
        folder = null;
        shell = null;
    }

    // A comment's key follows its 4-byte little-endian length, whose last byte is 0 below 16 MB,
    // so a key is not found inside a longer one (ARTIST= inside ALBUMARTIST=).
    private static int IndexOfKey(string data, string key)
    {
        // Searches for the key with a null in front and returns the position just after that null,
        // where the key itself starts. E.g. "\0TITLE=" found at 96 returns 97, and the key's
        // 4-byte length sits at 93 to 96.
        int index = data.IndexOf("\0" + key, StringComparison.Ordinal);
        return index == -1 ? -1 : index + 1;
    }

    /// <summary>
    /// Finds Vorbis comments in the first 5000 bytes of the file by plain text search, without
    /// walking the container. Comments beyond that window are not seen, and files of 5000 bytes or
    /// less are not read at all. A file starting with "ID3" goes to readID3v1Tags instead.
    /// </summary>
    public void readVorbis()
    {
        FileStream oFileStream1;
        oFileStream1 = new FileStream(location, FileMode.Open, FileAccess.Read);
        if (oFileStream1.Length > 5000)
        {
            int size = 5000;
            byte[] dataArray = new byte[size];
            oFileStream1.Read(dataArray, 0, dataArray.Length);
            Encoding encode = new ASCIIEncoding();
            // ASCII decoding gives one character per byte, so a string index equals a byte offset
            // into dataArray. Bytes above 0x7F decode as '?', which cannot match the ASCII keys.
            string strData = encode.GetString(dataArray);
            // Keys are searched in an upper-cased copy so "title=" and "TITLE=" both match, while
            // values are decoded from the raw bytes and keep their case.
            string upperData = strData.ToUpper();
            if (!upperData.StartsWith("ID3"))
            {
                Encoding encode2 = new UTF8Encoding();
                bool taginfofound = false;

                string tag = "TITLE=";
                int indt = IndexOfKey(upperData, tag);
                int taglen;
                if (indt != -1)
                {
                    // The 4 bytes before the key are the comment's little-endian length, which
                    // covers "KEY=value". E.g. "TITLE=Hello" has length 11, so 11 - 6 = 5 bytes
                    // are decoded as UTF-8 from indt + 6.
                    taglen = System.BitConverter.ToInt32(dataArray, indt - 4);
                    title = encode2.GetString(dataArray, indt + tag.Length, taglen - tag.Length);
                    taginfofound = true;
                }

                // The same lookup repeats for each key. Only the first match of a key is used, and
                // any key found sets taginfofound.
                tag = "ALBUM=";
                indt = IndexOfKey(upperData, tag);
                if (indt != -1)
                {
                    taglen = System.BitConverter.ToInt32(dataArray, indt - 4);
                    albumName = encode2.GetString(dataArray, indt + tag.Length, taglen - tag.Length);
                    taginfofound = true;
                }

                tag = "ARTIST=";
                indt = IndexOfKey(upperData, tag);
                if (indt != -1)
                {
                    taglen = System.BitConverter.ToInt32(dataArray, indt - 4);
                    artist = encode2.GetString(dataArray, indt + tag.Length, taglen - tag.Length);
                    taginfofound = true;
                }

                tag = "GENRE=";
                indt = IndexOfKey(upperData, tag);
                if (indt != -1)
                {
                    taglen = System.BitConverter.ToInt32(dataArray, indt - 4);
                    genre = encode2.GetString(dataArray, indt + tag.Length, taglen - tag.Length);
                    taginfofound = true;
                }

                tag = "DATE=";
                indt = IndexOfKey(upperData, tag);
                if (indt != -1)
                {
                    taglen = System.BitConverter.ToInt32(dataArray, indt - 4);
                    year = encode2.GetString(dataArray, indt + tag.Length, taglen - tag.Length);
                    taginfofound = true;
                }

                tag = "TRACKNUMBER=";
                indt = IndexOfKey(upperData, tag);
                if (indt != -1)
                {
                    taglen = System.BitConverter.ToInt32(dataArray, indt - 4);
                    // The track text is stored raw, e.g. "3/12", for GetTrackString to parse.
                    id3TrackNumber = encode2.GetString(dataArray, indt + tag.Length, taglen - tag.Length);
                    taginfofound = true;
                }
                oFileStream1.Close();
                // With no key found, the path fallback fills title, album, artist and genre from
                // the file and folder names.
                if (taginfofound)
                    hasID3Tag = true;
                else
                {
                    setAlubumInfoByPath(filename);
                }

            }
            else
            {
                // A file with an ID3v2 header gets both ID3 formats tried through readID3v1Tags.
                readID3v1Tags();
            }
        }
    }

    /// <summary>
    /// Reads both ID3v1, from the last 128 bytes, and ID3v2, from a header at offset 0. ID3v2 is
    /// parsed second, so its values overwrite ID3v1 values for the same field. Files of 200 bytes
    /// or less are skipped, and when neither tag is present the path fallback runs.
    /// </summary>
    public void readID3v1Tags()
    {
        FileStream oFileStream = new FileStream(location, FileMode.Open, FileAccess.Read);
        if (oFileStream.Length > 200)
        {
            int size = 128;
            byte[] dataArray = new byte[size];
            // The ID3v1 block is "TAG", then title 30, artist 30, album 30, year 4 and comment 28
            // bytes, with bytes 125 to 127 for the track and genre.
            oFileStream.Seek(-128, SeekOrigin.End);
            oFileStream.Read(dataArray, 0, 128);
            Encoding encode = new ASCIIEncoding();
            String strData = encode.GetString(dataArray);

            int hdrSize = 3;
            byte[] dataTag = new byte[hdrSize];
            byte[] dataSize = new byte[4];
            // The first three file bytes read "ID3" when an ID3v2 header is present. Byte 3 is the
            // major version, which picks the frame layout in the loop below.
            oFileStream.Seek(0, SeekOrigin.Begin);
            oFileStream.Read(dataSize, 0, 3);
            string strTag = encode.GetString(dataSize);

            byte[] verByte = new byte[1];
            oFileStream.Seek(3, SeekOrigin.Begin);
            oFileStream.Read(verByte, 0, 1);

            byte[] dataheaderflags = new byte[1];
            byte flagBytes = Convert.ToByte(1);
            oFileStream.Seek(5, SeekOrigin.Begin);
            oFileStream.Read(dataheaderflags, 0, 1);

            long len = oFileStream.Length;
            if (strData.Substring(0, 3) == "TAG")
            {
                if (!strTag.StartsWith("ID3"))
                    oFileStream.Close(); // only close if a ID3v2 tag is not found

                // Fields are trimmed of spaces and nulls, and any control character still inside
                // becomes a space.
                char[] charactersToTrim = { (char)0 };
                title = strData.Substring(3, 30).Trim().Trim(charactersToTrim);
                artist = strData.Substring(33, 30).Trim().Trim(charactersToTrim);
                albumName = strData.Substring(63, 30).Trim().Trim(charactersToTrim);
                year = strData.Substring(93, 4).Trim().Trim(charactersToTrim);
                comment = strData.Substring(97, 28).Trim().Trim(charactersToTrim);

                title = removeNull(title);
                artist = removeNull(artist);
                albumName = removeNull(albumName);
                year = removeNull(year);
                comment = removeNull(comment);

                // A zero at byte 125 marks the ID3v1.1 layout, where byte 126 is the track number.
                // Otherwise the track is "0", which GetTrackString turns into an empty string.
                if (strData[125] == 0)
                    id3TrackNumber = "" + dataArray[126];
                else
                    id3TrackNumber = "" + 0;
                // A genre byte above 125 counts as no genre (-1) before the name lookup.
                var genreid = dataArray[127];
                id3Genre = Int32.Parse("" + genreid);
                if (id3Genre > 125)
                    id3Genre = -1;
                genre = Id3Genre.getGenre(id3Genre);
                hasID3Tag = true;
            }

            if (strTag.StartsWith("ID3"))
            {
                hasID3Tag = true;
                int[] sizebytes = new int[4];

                // read the next four bytes, the synchsafe tag size
                oFileStream.Seek(6, SeekOrigin.Begin);
                // Bytes 6 to 9 hold the tag size as four 7-bit groups.
                oFileStream.Read(dataSize, 0, 4);
                // 0xxxxxxx 0xxxxxxx 0xxxxxxx 0xxxxxxx

                sizebytes[3] = dataSize[3] | ((dataSize[2] & 0x01) << 7);
                // Repacks the four 7-bit groups into four 8-bit bytes of one number. E.g. 00 00 02
                // 01 gives sizebytes 0, 0, 1, 1, that is 257, and realsize adds the 10-byte header
                // to make 267.
                sizebytes[2] = (dataSize[2] >> 1) & 0x3F | ((dataSize[1] & 0x03) << 6);
                sizebytes[1] = (dataSize[1] >> 2) & 0x1F | ((dataSize[0] & 0x07) << 5);
                sizebytes[0] = (dataSize[0] >> 3) & 0x0F;

                UInt64 realsize = (uint)10 + ((uint)sizebytes[3] | ((uint)sizebytes[2]) << 8 | ((uint)sizebytes[1]) << 16 | ((uint)sizebytes[0]) << 24);
                // jumpsize starts at the whole tag size so the loop's first check passes; each
                // frame then replaces it with that frame's own size.
                int jumpsize = (int)realsize;
                int newstart = 0;
                bool firstLoop = true;

                string ss = verByte[0].ToString();
                // Walks frames from the start of the file. newstart points at the end of the
                // previous frame's data, and each pass first steps over a header, which on the
                // first pass is the 10-byte tag header. The walk goes on while newstart is inside
                // the file and jumpsize is not negative.
                while (newstart >= 0 && newstart < len && jumpsize >= 0)
                {
                    bool compressed = false;
                    string headerType = "";

                    // ID3v2.2 frame headers are a 3-byte ID and a 3-byte big-endian size. E.g. the
                    // first header sits at 10 with its data at 16, and after a 20-byte frame the
                    // next header is at 36.
                    if (ss == "2")
                    {
                        if (firstLoop)
                        {
                            newstart = newstart + 10;
                            firstLoop = false;
                        }
                        else
                            newstart = newstart + 6;
                        oFileStream.Seek(newstart, SeekOrigin.Begin);
                        oFileStream.Read(dataTag, 0, 3);
                        headerType = encode.GetString(dataTag);

                        oFileStream.Seek(newstart + 3, SeekOrigin.Begin);
                        oFileStream.Read(dataTag, 0, 3);
                    }
                    else
                    {
                        // Version 3 and 4 frame headers are a 4-byte ID, a 4-byte size and 2 flag
                        // bytes, so the second flag byte is read at newstart + 9.
                        newstart = newstart + 10;
                        oFileStream.Seek(newstart, SeekOrigin.Begin);
                        oFileStream.Read(dataSize, 0, 4);
                        headerType = encode.GetString(dataSize);
                        if (headerType == "")
                        {
                            break;
                        }
                        oFileStream.Seek(newstart + 4, SeekOrigin.Begin);
                        oFileStream.Read(dataSize, 0, 4);
                        byte[] flagbyte = new byte[1];
                        oFileStream.Seek(newstart + 9, SeekOrigin.Begin);
                        oFileStream.Read(flagbyte, 0, 1);
                        // BitArray numbers bits from the least significant, so index 7 is the 0x80
                        // bit of the second flag byte, the compression flag in the ID3v2.3 layout.
                        BitArray bitarray = new BitArray(flagbyte);
                        if (bitarray[7])
                        {
                            compressed = true;
                        }
                    }
                    if (ss == "2")
                    {
                        // Leaves the stream at the frame data, where getContents and the picture
                        // reader start.
                        oFileStream.Seek(newstart + 6, SeekOrigin.Begin);
                        try
                        {
                            jumpsize = Convert.ToInt32((uint)dataTag[0] << 16 | (uint)dataTag[1] << 8 | (uint)dataTag[2]);
                        }
                        catch (Exception e11)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Version 3 sizes are plain 32-bit big-endian, and a value beyond int
                        // range throws in Convert.ToInt32, ending the walk. E.g. bytes 00 00 01 7F
                        // give 383 read plainly, or 255 read as synchsafe for version 4.
                        oFileStream.Seek(newstart + 10, SeekOrigin.Begin);
                        try
                        {
                            // ID3v2.4 frame sizes are synchsafe, 7 bits a byte
                            jumpsize = ss == "4" ? (dataSize[0] << 21 | dataSize[1] << 14 | dataSize[2] << 7 | dataSize[3]) : Convert.ToInt32((uint)dataSize[0] << 24 | (uint)dataSize[1] << 16 | (uint)dataSize[2] << 8 | (uint)dataSize[3]);
                        }
                        catch (Exception e11)
                        {
                            break;
                        }
                    }

                    string content;
                    // Text frames match both the 4-character IDs and the 3-character ID3v2.2 IDs.
                    // The title check stands alone, the rest form one else-if chain, and a matched
                    // frame's text replaces the field's earlier value.
                    if (headerType == "TIT2" || headerType == "TT2")
                    {
                        content = getContents(oFileStream, jumpsize, compressed);
                        title = content;
                    }
                    // The track text is kept raw, e.g. "3/12", for GetTrackString.
                    if (headerType == "TRCK")
                    {
                        content = getContents(oFileStream, jumpsize, compressed);
                        try
                        {
                            id3TrackNumber = content;
                        }
                        catch (Exception e112)
                        {
                        }
                    }
                    else
                        if (headerType == "TPE1" || headerType == "TP1")
                        {
                            content = getContents(oFileStream, jumpsize, compressed);
                            artist = content;
                        }
                        else if (headerType == "TALB" || headerType == "TAL")
                        {
                            content = getContents(oFileStream, jumpsize, compressed);
                            albumName = content;
                        }
                        else
                            if (headerType == "TYER" || headerType == "TYE" || headerType == "TDRC")
                            {
                                content = getContents(oFileStream, jumpsize, compressed);
                                year = content;
                            }
                            else
                                if (headerType == "TCOM" || headerType == "TCM")
                                {
                                    content = getContents(oFileStream, jumpsize, compressed);
                                    composer = content;
                                }
                                else
                                    if (headerType == "TOLY" || headerType == "TOL" || headerType == "TXT")
                                    {
                                        content = getContents(oFileStream, jumpsize, compressed);
                                        lyricist = content;
                                    }
                                    else
                                        if (headerType == "TSOA")
                                        {
                                            content = getContents(oFileStream, jumpsize, compressed);
                                            albumsort = content;
                                        }
                                        else
                                            if (headerType == "TSOP")
                                            {
                                                content = getContents(oFileStream, jumpsize, compressed);
                                                performersort = content;
                                            }
                                            else
                                                if (headerType == "TSOT")
                                                {
                                                    content = getContents(oFileStream, jumpsize, compressed);
                                                    titlesort = content;
                                                }
                                                else
                                                    if (headerType == "TOPE")
                                                    {
                                                        content = getContents(oFileStream, jumpsize, compressed);
                                                        originalartist = content;
                                                    }
                                                    else
                                                        if (headerType == "TORY")
                                                        {
                                                            content = getContents(oFileStream, jumpsize, compressed);
                                                            originalyear = content;
                                                        }
                                                        else
                                                            if (headerType == "COMM")
                                                            {
                                                                content = getContents(oFileStream, jumpsize, compressed);
                                                                comment = content;
                                                            }
                                                            else
                                                                if (headerType == "TMOO")
                                                                {
                                                                    content = getContents(oFileStream, jumpsize, compressed);
                                                                    mood = content;
                                                                }
                                                                else
                                                                    if (headerType == "TCON" || headerType == "TCO")
                                                                    {
                                                                        content = getContents(oFileStream, jumpsize, compressed);

                                                                        // For genres in the "(17)Rock" style, the number in
                                                                        // parentheses is parsed into id3Genre. If it does
                                                                        // not parse, id3Genre keeps its earlier value, which
                                                                        // may come from the ID3v1 block.
                                                                        if (content.StartsWith("("))
                                                                        {
                                                                            int fidx = content.IndexOf(")", 1);
                                                                            string numstr = content.Substring(1, fidx - 1);
                                                                            try
                                                                            {
                                                                                id3Genre = Int32.Parse(numstr);
                                                                            }
                                                                            catch (Exception e111)
                                                                            { }
                                                                            // A number above 147 is dropped: its "(n)" text is
                                                                            // removed, the rest is kept as the genre and
                                                                            // id3Genre is reset to -1; e.g. "(200)Chillout"
                                                                            // gives "Chillout". Otherwise the name comes from
                                                                            // Id3Genre.getGenre and any text after the
                                                                            // parentheses is ignored.
                                                                            if (id3Genre > 147)
                                                                            {
                                                                                string searchfor = "(" + id3Genre + ")";
                                                                                int idx = content.IndexOf(searchfor);
                                                                                if (idx != -1)
                                                                                {
                                                                                    genre = content.Replace(searchfor, "");
                                                                                    genre = genre.Trim();
                                                                                }
                                                                                id3Genre = -1;
                                                                            }
                                                                            else
                                                                            {
                                                                                genre = Id3Genre.getGenre(id3Genre);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // A plain text genre is used as it stands.
                                                                            genre = content;
                                                                        }
                                                                    }
                                                                    else
                                                                        if (headerType == "APIC")
                                                                        {
                                                                            // APIC data is not text: the size is taken again
                                                                            // from the frame header and the whole body is read,
                                                                            // clamped to the bytes left in the file.
                                                                            jumpsize = ss == "4" ? (dataSize[0] << 21 | dataSize[1] << 14 | dataSize[2] << 7 | dataSize[3]) : Convert.ToInt32((uint)dataSize[0] << 24 | (uint)dataSize[1] << 16 | (uint)dataSize[2] << 8 | (uint)dataSize[3]);
                                                                            int picturelen = (int)Math.Min(jumpsize, Math.Max(0, oFileStream.Length - oFileStream.Position));
                                                                            byte[] dataArrayx = new byte[picturelen];
                                                                            oFileStream.Read(dataArrayx, 0, picturelen);
                                                                            // The APIC body is an encoding byte, a
                                                                            // null-terminated MIME type, one picture-type byte,
                                                                            // a null-terminated description and then the image.
                                                                            // The scan counts zero bytes, skips the picture-type
                                                                            // byte after the second zero and stops at the third.
                                                                            // E.g. encoding 0, "image/png" at 1 to 9 and an
                                                                            // empty description put zeros at 0, 10 and 12, so
                                                                            // datastart is 13.
                                                                            int bytecounter = 0;
                                                                            bool foundfirst = false;
                                                                            for (int kk = 0; kk < dataArrayx.Length; kk++)
                                                                            {
                                                                                byte currentbyte = dataArrayx[kk];
                                                                                if (currentbyte.ToString() == "0")
                                                                                    bytecounter++;
                                                                                if (bytecounter == 2 && !foundfirst)
                                                                                {
                                                                                    kk++;
                                                                                    foundfirst = true;
                                                                                }
                                                                                else if (bytecounter == 3)
                                                                                {
                                                                                    bytecounter = kk;
                                                                                    break;
                                                                                }
                                                                            }
                                                                            int datastart = (bytecounter + 1);
                                                                            int pictureSize = dataArrayx.Length - datastart;

                                                                            // After the read, Position is at the end of the
                                                                            // frame body, so this turns datastart into a file
                                                                            // offset.
                                                                            startpos = oFileStream.Position - dataArrayx.Length + datastart;
                                                                            endpos = startpos + pictureSize;
                                                                        }
                    // Any frame, recognised or not, marks the file as tagged.
                    hasID3Tag = true;

                    // Moves past this frame's data; a sum that overflows int wraps negative and
                    // ends the walk.
                    newstart = newstart + jumpsize;
                    if (newstart < 0)
                    {
                        break;
                    }
                }
                oFileStream.Close();
            }
            else // no tag used
            {
                oFileStream.Close();
                // No ID3v2 header: the fields come from the file and folder names, and the file
                // counts as untagged even if an ID3v1 block was read above.
                setAlubumInfoByPath(filename);
                hasID3Tag = false;
            }
        }
    }

    /// <summary>
    /// Fills only the title, album, artist and genre fields that are still empty, using the file
    /// name before its last dot and then the parent, grandparent and great-grandparent folder
    /// names. E.g. "C:\Music\Rock\Band\Live\01.mp3" gives title "01", album "Live", artist "Band"
    /// and genre "Rock". Levels missing near the root leave artist or genre empty, and hasID3Tag is
    /// cleared.
    /// </summary>
    private void setAlubumInfoByPath(string filename)	// sets title, album, genre and artist by directory structure
    {
        hasID3Tag = false;
        if (filename != "")
        {
            int di = filename.LastIndexOf(".");
            string ttt = filename.Substring(0, di);
            string tpath = location;
            int dx = tpath.LastIndexOfAny(new char[]{'/','\\'});
            string tpath2 = tpath.Substring(0, dx);
            int iy = tpath2.LastIndexOfAny(new char[]{'/','\\'});
            string albumNameZZ = tpath2.Substring(iy + 1);
            string artistZZ = "";
            string genreZZ = "";
            if (iy != -1)
            {
                // Each step cuts the full path at the separator just found and takes the next
                // folder name up. The index lies inside both strings, so cutting tpath gives the
                // same prefix as cutting tpath2.
                tpath2 = tpath.Substring(0, iy);
                iy = tpath2.LastIndexOfAny(new char[]{'/','\\'});
                if (iy != -1)
                {
                    artistZZ = tpath2.Substring(iy + 1);
                    tpath2 = tpath.Substring(0, iy);
                    iy = tpath2.LastIndexOfAny(new char[]{'/','\\'});
                    if (iy != -1)
                        genreZZ = tpath2.Substring(iy + 1);
                }
            }
            if (title == "")
                title = ttt;
            if (albumName == "")
                albumName = albumNameZZ;
            if (artist == "")
                artist = artistZZ;
            if (genre == "")
                genre = genreZZ;
        }
    }
}
