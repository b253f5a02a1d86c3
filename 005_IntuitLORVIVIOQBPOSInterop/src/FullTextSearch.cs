using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Reads a full-text index held in a byte array. The header is parsed once in the constructor,
    /// and word entries are then walked on each search.
    /// </summary>
    public class FullTextSearch
    {
        byte[] _raw;
        int _indexedFileCount;
        int _rootOffset;
        int _pageCount;
        short _depth;
        byte _scaleDocumentIndex;
        byte _rootDocumentIndex;
        byte _scaleCodeCount;
        byte _rootCodeCount;
        byte _scaleLocationCodes;
        byte _rootLocationCodes;
        int _nodeSize;
        int _lengthOfLongestWord;
        int _totalWordCount;
        int _uniqueWordCount;
        Encoding _encoding = Encoding.UTF8;
        List<TopicEntry> _topics;

        public FullTextSearch(byte[] data, List<TopicEntry> topics)
        {
            _raw = data;
            ParseHeader(data);
            _topics = topics;
        }

        /// <summary>
        /// Fixed header offsets. BitConverter reads them in the machine's byte order.
        /// </summary>
        void ParseHeader(byte[] headerData)
        {
            _indexedFileCount = BitConverter.ToInt32(headerData, 4);
            _pageCount = BitConverter.ToInt32(headerData, 16);
            _rootOffset = BitConverter.ToInt32(headerData, 20);
            _depth = BitConverter.ToInt16(headerData, 24);

            _scaleDocumentIndex = headerData[30];
            _rootDocumentIndex = headerData[31];
            _scaleCodeCount = headerData[32];
            _rootCodeCount = headerData[33];
            _scaleLocationCodes = headerData[34];
            _rootLocationCodes = headerData[35];

            // Only scale 2 is accepted for all three s/r codes; any other value throws.
            if (_scaleDocumentIndex != 2 ||
                _scaleCodeCount != 2 ||
                _scaleLocationCodes != 2)
            {
                throw new InvalidOperationException("Unsupported scale for s/r encoding !");
            }

            _nodeSize = BitConverter.ToInt32(headerData, 46);
            _lengthOfLongestWord = BitConverter.ToInt32(headerData, 62);
            _totalWordCount = BitConverter.ToInt32(headerData, 66);
            _uniqueWordCount = BitConverter.ToInt32(headerData, 70);
            // The index's language code selects the culture whose ANSI code page decodes the
            // stored words. An unknown code makes the CultureInfo constructor throw.
            int languageCode = BitConverter.ToInt32(headerData, 126);

            // set us our default encoding 
            var queryCI = new CultureInfo(languageCode);
            _encoding = Encoding.GetEncoding(queryCI.TextInfo.ANSICodePage);
        }

        /// <summary>
        /// Full text search of topics
        /// note: default query search(AND search)
        ///       if searchAny is set then it is an OR search
        /// </summary>
        public List<TopicEntry> Search(string search, bool searchAny, ref int hits)
        {
            // hits is in/out: on entry it is the maximum number of topics to return, on exit the
            // total number of matching topics.
            string query = search.ToLower();
            // Splits on single spaces. Repeated spaces give empty entries, which are skipped.
            string[] wordsRaw = query.Split(' ');
            int maxRecords = hits;
            hits = 0;
            Dictionary<int, TopicRank> topicIds = new Dictionary<int, TopicRank>();
            int searchCounter = 0;
            for (int w = 0; w < wordsRaw.Length; w++)
            {
                string word = wordsRaw[w];
                if (String.IsNullOrEmpty(word)) continue;
                // A word counts as exact only if it both starts and ends with a quote. A lone
                // quote becomes empty and is then skipped as too short.
                bool exactWord = word[0] == '"' && word[word.Length - 1] == '"';
                // remove qute marks ""
                if (exactWord) word = word.Replace("\"", "");
                // In AND mode, once a counted word leaves no topics, the whole search returns
                // null.
                if (searchCounter > 0 && !searchAny && topicIds.Count == 0) // AND search failed
                    return null;
                // Skipped words do not advance searchCounter, so the first word of two or more
                // letters seeds the topic set.
                if (word.Length < 2) continue; // skip words with less than two letters
                Dictionary<int, int> currentTopicIds = SearchSingleWord(word, exactWord);
                if (!searchAny && searchCounter > 0)
                {
                    // reset all marks : we have already writen (+) in previous words
                    foreach (var kvp in topicIds)
                        kvp.Value.Mark = false;
                }
                foreach (var kvp in currentTopicIds)
                {
                    TopicRank tr = null;
                    if (!topicIds.TryGetValue(kvp.Key, out tr))
                    {
                        // In AND mode, topics absent from the seed set are never added by later
                        // words.
                        if (searchCounter > 0 && !searchAny) continue; 
                        tr = new TopicRank();
                        topicIds.Add(kvp.Key, tr);
                    }
                    tr.Rank += kvp.Value;
                    tr.Mark = true;
                }
                // Keeps only topics that the current word marked. For example, seed {1,2} and next
                // word {2,3} leave {2}.
                if (!searchAny && searchCounter > 0)
                {
                    // drop records which doesn't have either Tmark or Xmark (AND SEARCH)
                    List<int> remove = new List<int>();
                    foreach (var kvp in topicIds) if (!kvp.Value.Mark) remove.Add(kvp.Key);
                    foreach (int r in remove) topicIds.Remove(r);
                }
                searchCounter++;
            }
            // No match returns null, not an empty list.
            if (topicIds.Count == 0) return null;
            List<IntPair> ints = new List<IntPair>();
            IntPair ip;
            foreach (var kvp in topicIds)
            {
                ip = new IntPair() { Left = kvp.Key, Right = kvp.Value.Rank };
                ints.Add(ip);
            }
            hits = ints.Count;
            // Highest rank first. Order among equal ranks follows dictionary enumeration.
            ints.Sort((x, y) => y.Right.CompareTo(x.Right));
            List<TopicEntry> rt = new List<TopicEntry>();
            foreach (IntPair i in ints)
            {
                // Topic ids are used directly as indexes into the topic list passed to the
                // constructor.
                rt.Add(_topics[i.Left]);
                // The check runs after adding, so a maximum of 0 or less still returns one topic.
                if (rt.Count >= maxRecords) break;
            }
            return rt;
        }
        
        /// <summary>
        /// uses string builder to enhance performance because it could be a big loop
        /// </summary>
        static StringBuilder Builder = new StringBuilder();

        /// <summary>
        /// for every topic we store here how many times it was found and how close were the words
        /// <code>this[TopicID] = Rank</code>
        /// </summary>
        Dictionary<int, int> SearchSingleWord(string word, bool exactWord)
        {
            // Only a two-level index is walked; any other depth finds nothing.
            if (_depth != 2) return new Dictionary<int, int>();
            Dictionary<int, int> dictionaryRank = new Dictionary<int, int>();
            short rootPageNumber = BitConverter.ToInt16(_raw, _rootOffset);
            string searchItem = word.ToLower();
            int searchItemLength = searchItem.Length;
            string prevNodeWord = "";
            int nodeDataOffset = _rootOffset + 2;
            string currentWord;
            for (int page = 0; page < _pageCount; page++)
            {
                // Entry layout: total length byte, reuse count byte, new characters, 4-byte data
                // page, 2-byte record id. The length counts the reuse byte, hence the decrement
                // below. For example, length 5, reuse 3 and previous word "apple" give "app" plus
                // 4 decoded bytes.
                byte nTotalLength = _raw[nodeDataOffset];
                byte nCharsToReuse = _raw[nodeDataOffset + 1];
                nodeDataOffset += 2;
                Builder.Length = 0;
                if (nCharsToReuse > 0 && nCharsToReuse <= prevNodeWord.Length) Builder.Append(prevNodeWord.Substring(0, nCharsToReuse));
                nTotalLength--;
                Builder.Append(_encoding.GetString(_raw, nodeDataOffset, nTotalLength));
                currentWord = Builder.ToString();
                nodeDataOffset += nTotalLength;
                int keyDataPageNumber = BitConverter.ToInt32(_raw, nodeDataOffset);
                nodeDataOffset += 6; // 4+2 = skip key page number and key record ID
                // Compares only the first searchItemLength characters, using the culture-sensitive
                // overload. Entries sorting before the search word are passed over.
                int comparison = string.Compare(currentWord, 0, searchItem, 0, searchItemLength);
                if (comparison >= 0)
                {
                    int wordDataPageNumber = keyDataPageNumber;
                    int nextDataPage = BitConverter.ToInt32(_raw, wordDataPageNumber);
                    wordDataPageNumber += 6; // skip next pointer and record id
                    short dataItemCount = BitConverter.ToInt16(_raw, wordDataPageNumber);
                    wordDataPageNumber += 2; // skip data item count
                    // now we have the node it self, we iterate on its data
                    string nodePrevWord = "";
                    // instead of counting we detect node end which might contain null padding data
                    while (true)
                    {
                        // Stops at the node-size limit or at a zero length byte, which marks null
                        // padding.
                        if (wordDataPageNumber > keyDataPageNumber + _nodeSize) break;
                        nTotalLength = _raw[wordDataPageNumber];
                        if (nTotalLength == 0) break; // or NPD
                        nCharsToReuse = _raw[wordDataPageNumber + 1];
                        wordDataPageNumber += 2;
                        Builder.Length = 0;
                        if (nCharsToReuse > 0 && nCharsToReuse <= nodePrevWord.Length) Builder.Append(nodePrevWord.Substring(0, nCharsToReuse));
                        nTotalLength--; // assume there is always one byte
                        if (nTotalLength > 0)
                            Builder.Append(_encoding.GetString(_raw, wordDataPageNumber, nTotalLength));
                        string nodeWord = Builder.ToString();
                        wordDataPageNumber += nTotalLength;
                        // When this flag byte is 1, every hit of the word gets a 10-point bonus.
                        byte caseBool = _raw[wordDataPageNumber];
                        wordDataPageNumber++;
                        // now we have to skip wcl enc-int
                        // this encoded unsigned integer. By removing bit 7 and concatenating the remaining 7-bit quantities, starting with the lowest order bits, a 32-bit word is derived.
                        // Bit 7 of each byte, when set, indicates that the next byte contains additional bits to be added to the number.Zero bits are used to pad unused bits of the last byte.
                        int wclBitsCount;
                        // Skips the bit-count enc-int, which is read but not used for decoding.
                        int encLength = ParseEncInt(_raw, wordDataPageNumber, out wclBitsCount);
                        wordDataPageNumber += encLength;
                        int topicRecordsNumber = BitConverter.ToInt32(_raw, wordDataPageNumber);
                        wordDataPageNumber += 6; // skip topic record pointer and record id
                        int wclBytesCount;
                        // The byte length of the WCL, used to size the bit expansion.
                        encLength = ParseEncInt(_raw, wordDataPageNumber, out wclBytesCount);
                        // now we have to skip encInt as we did with wclBitsCount
                        wordDataPageNumber += encLength;
                        // Quoted words must match in full; others match any index word starting
                        // with the search text.
                        bool found = exactWord ? nodeWord == searchItem : nodeWord.StartsWith(searchItem);
                        if (found)
                        {
                            List<Hits> topics = GetTopicsFromWCL(_raw, topicRecordsNumber, wclBytesCount);
                            if (topics != null)
                            {
                                int extraChars = nodeWord.Length - searchItemLength;
                                foreach (Hits t in topics)
                                {
                                    int rank;
                                    if(!dictionaryRank.TryGetValue(t.TopicId, out rank)) rank = 0;
                                    // Rank per topic adds 5 plus the occurrence count, plus 5 for
                                    // no extra characters or minus one per extra character. For
                                    // example, "prin" matching "print" with 3 occurrences adds
                                    // 5+3-1 = 7.
                                    rank += 5 + t.WordCount;
                                    if (extraChars == 0) rank += 5;
                                    else rank -= extraChars; // one point per extra char
                                    if (caseBool == 1) rank += 10; // case sensitive
                                    dictionaryRank[t.TopicId] = rank;
                                }
                            }
                        }
                        nodePrevWord = nodeWord;
                    } // all data in this node
                } // search with equal or higher is found
                // Entries are sorted, so once the entry word sorts after the search word no later
                // entry can match.
                if (string.Compare(currentWord, searchItem) > 0) break; // we have reached character higher or equal so no need to check next node
                prevNodeWord = currentWord;
            } // all nodes
            return dictionaryRank;
        }

        /// <summary>
        /// this encoding is used in key indexes and word indexes 
        ///
        /// note: we don't use BitConverter here because this might be machine dependent (big endian/little endian) byte ordering 
        /// </summary>
        /// <returns>int: bytes number consumed</returns>
        static int ParseEncInt(byte[] buffer, int offset, out int result)
        {
            // Reads at most 5 bytes and returns how many were used. Five bytes that all have the
            // continuation bit set return 0. For example, 0x85 0x01 gives 5 | (1 << 7) = 133 and
            // returns 2.
            result = 0;
            int shiftBy = 0;
            // Integers are stored least significant byte first.
            for (int i = 0; i < 5; i++)
            {
                byte raw = buffer[offset + i];
                result |= ((raw & 0x7F) << shiftBy);
                shiftBy += 7;
                if ((raw & 0x80) == 0) // 0x80 = 10000000
                {
                    return i + 1;
                }
            }
            return 0;
        }

        class TopicRank
        {
            public int Rank;
            public bool Mark;
            public static readonly TopicRank Zero = new TopicRank();
        }

        class Hits
        {
            public int TopicId;
            public int WordCount;
            public ushort[] Words;
        }

        /// <summary>
        /// return the topic ids and weight combined from those topic ids and words (positions)
        /// </summary>
        List<Hits> GetTopicsFromWCL(byte[] data, int wclOffset, int wclLength)
        {
            List<Hits> rt = new List<Hits>();
            // Expand wcl into a bit array, so individual bits are more easily accessible.
            byte[] wclBits = new byte[wclLength * 8];
            int c = 0;
            for (int i = 0; i < wclLength; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    wclBits[c] = (byte)(data[wclOffset + i] & (byte)(1 << (7 - j))) > 0 ? (byte)1 : (byte)0;
                    c++;
                }
            }
            c = 0;
            int topicId = 0;
            while (c < wclBits.Length)
            {
                Hits h = new Hits();
                // Topic ids are stored as gaps from the previous id, so they are summed.
                topicId += BinaryReaderHelp.ReadSRItem(wclBits, _scaleDocumentIndex, _rootDocumentIndex, ref c);
                int wordsCount = BinaryReaderHelp.ReadSRItem(wclBits, _scaleCodeCount, _rootCodeCount, ref c);
                h.TopicId = topicId;
                h.WordCount = wordsCount;
                h.Words = new ushort[wordsCount];
                int w = 0;
                for (int i = 0; i < wordsCount; i++)
                {
                    // Word positions are also gaps, accumulated per topic. Positions outside
                    // 0-65534 stay 0.
                    w += BinaryReaderHelp.ReadSRItem(wclBits, _scaleLocationCodes, _rootLocationCodes, ref c);
                    if (i < h.Words.Length && w >= 0 && w < 65535) h.Words[i] = (ushort)w;
                }
                // To the end of the last byte
                while (c % 8 != 0) c++;
                // Entries with no words are dropped.
                if (h.WordCount > 0) // accept only hits with words in the topic
                    rt.Add(h);
            }
            return rt;
        }
    }

    internal class BinaryReaderHelp
    {
        /// <summary>
        /// a varible length encoding for the RelitiveDistance
        /// </summary>
        /// <returns>return value between 0 and 65535, 0 means end of stream, or data not available because we read-ed all bits</returns>
        internal static int ReadSRItem(byte[] wclBits, int s, int r, ref int nBitIndex)
        {
            int rt;
            int sBitCount = r;
            int leadingOnes = 0;

            int i;
            // 1s followed by a zero; 1s are counted.
            while (wclBits[nBitIndex++] == 1)
            {
                leadingOnes++;
            }
            // The value is encoded as either fixed 1- or 2-bit binary
            if (leadingOnes == 0)
            {
                int result0 = 0;
                for (i = 0; i < sBitCount; i++)
                {
                    result0 |= ((1 & wclBits[nBitIndex]) << (sBitCount - i - 1));
                    nBitIndex++;
                }
                rt = result0;
            }
            else
            {
                sBitCount = sBitCount + leadingOnes - 1;
                // or a 1- or 2-bit binary with exponential values
                int binaryValue = 0;
                int exponentialValue = 0;
                for (i = 0; i < sBitCount; i++)
                {
                    binaryValue |= ((1 & wclBits[nBitIndex]) << (sBitCount - i - 1));
                    nBitIndex++;
                }

                for (int j = 0; j < r; j++)
                {
                    exponentialValue = exponentialValue << 1;
                    exponentialValue |= 1;
                }
                // Add one to e.
                exponentialValue = exponentialValue + 1;
                exponentialValue = exponentialValue * (int)Math.Pow(2, (double)(leadingOnes - 1));
                // Add v and e in determining the decoded value.
                rt = exponentialValue + binaryValue;
            }

            return rt;
        }
    }

    public class IntPair
    {
        public int Left;
        public int Right;
    }
}
