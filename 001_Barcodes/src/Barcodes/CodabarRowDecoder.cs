using System.Collections;

namespace Barcodes
{
    /// <summary>
    /// Decodes Codabar barcodes from rows of measured bar and space widths.
    /// </summary>
    internal class CodabarRowDecoder : BarcodeDecoder
    {
        /// <summary>
        /// Legal codebar encoding sequences, the index position is the character value
        /// </summary>
        private string[] CODEBAR_TABLE = new string[]{
        /*  0 */  "0000011",
        /*  1 */  "0000110",
        /*  2 */  "0001001",
        /*  3 */  "1100000",
        /*  4 */  "0010010",
        /*  5 */  "1000010",
        /*  6 */  "0100001",
        /*  7 */  "0100100",
        /*  8 */  "0110000",
        /*  9 */  "1001000",
        /* -  */  "0001100",
        /* $  */  "0011000",
        /* :  */ "1000101",
        /* /  */ "1010001",
        /* .  */ "1010100",
        /* +  */  "0010101",
        /* A  */  "0011010",
        /* B  */  "0101001",
        /* C  */  "0001011",
        /* D  */ "0001110"};

        private Hashtable CODEBAR_LOOKUP; //will contain the sequences of the CODEBAR_TABLE Array as keys with their index position as the value

        /// <summary>
        /// List of characters that are used in the CODEBAR_TABLE
        /// </summary>
        private char[] CODEBAR_KEY = {
          '0','1','2','3','4','5','6','7','8','9','-','$',':','/','.','+','A','B','C','D'};

        #region Reading Variables
        //variables that will be used by the scan/read process
        ArrayList potentials;
        char[] chars;
        int[] counters;
        int[] indexmax;
        #endregion


        public CodabarRowDecoder()
        {//initial setup for the CODEBAR reading functions
            CODEBAR_LOOKUP = new Hashtable();
            for (int i = 0; i < CODEBAR_TABLE.Length; i++) //load up our hashtable
                CODEBAR_LOOKUP[CODEBAR_TABLE[i]] = i; //key, value   key is a legal CODEBAR code, value is its character index

            #region setup for reading
            // Shared scratch buffers reused by every MatchCharacter call, so one instance cannot
            // decode two rows at the same time.
            chars = new char[7];
            counters = new int[7];
            indexmax = new int[7];

            potentials = new ArrayList();

            Symbology = 7; // symbology index of Codabar
            #endregion
        }

        internal override int ComputeIndex(int count)
        {
            // Only values of the form 8n+7 that are at least 23 map to a code index; 23 gives 1,
            // 31 gives 2. Anything else returns -1.
            if (count >= 23 && count % 8 == 7)
                return (count / 8) - 1;
            else
                return -1;
        }

        internal override bool UsesChecksum() { return false; }

        internal override double GetPrimaryGapRatio() { return 0d; }

        internal override double GetSecondaryGapRatio() { return 0d; }

        /// <summary>
        /// Scans a row of widths for start/stop characters bordered by a quiet zone and reports each match.
        /// </summary>
        /// <returns>The smallest character width that was matched, or 32767 if none</returns>
        internal override int ScanRow(int x, int y, int length, int[] widths, int angle, int group)
        {
            // A leading zero width is skipped along with the first space so the scan begins on a
            // bar.
            int pos = widths[0] == 0 ? 3 : 1;
            int sum = 0;
            for (int k = 0; k < 7; k++)
                sum += widths[pos + k];

            int best = 32767;
            int quietRatio = 2;

            while (pos + 7 < length)
            {
                // A start character needs a space before it at least half its total width (or the
                // row edge) and a following gap under half its width.
                if ((pos == 1 || sum < widths[pos - 1] * quietRatio) && widths[pos + 7] < sum / 2)
                {   // wide space before, narrow gap after: possible start character
                    int value = MatchCharacter(widths, pos, sum, 16, 19);
                    if (value != -1)
                    {
                        FindOrAddBlock(x, y, widths, pos, 7, angle, value, true, group);
                        if (sum < best) best = sum;
                    }
                }
                else if (widths[pos - 1] < sum / 2 && (pos == length - 8 || sum < widths[pos + 7] * quietRatio))
                {   // narrow gap before, wide space after: possible stop character
                    int value = MatchCharacter(widths, pos, sum, 16, 19);
                    if (value != -1)
                    {
                        FindOrAddBlock(x, y, widths, pos, 7, angle, value, false, group);
                        if (sum < best) best = sum;
                    }
                }

                //slide the window one bar/space pair further
                sum -= widths[pos] + widths[pos + 1];
                pos += 2;
                // Keeps sum equal to the 7 widths from pos, avoiding a full recount per step.
                // Stepping by 2 keeps pos on bars.
                sum += widths[pos + 5] + widths[pos + 6];
            }
            return best;
        }

        /// <summary>
        /// Decodes a row of widths into CODEBAR character numbers between a start and a stop character.
        /// </summary>
        internal override void DecodeRow(int length, int[] widths, LineCandidate first, LineCandidate second)
        {
            int value = MatchCharacter(widths, 0, -1, 16, 19);
            if (value < 16 || value > 19)
                return;

            potentials.Clear();
            potentials.Add(value);

            // Each character takes 7 widths plus one inter-character gap, so characters begin
            // every 8 widths; the start character occupies 0..6 and the gap 7.
            int pos = 8;
            while (length - pos > 7)
            {
                value = MatchCharacter(widths, pos, -1, 0, 15);
                // A 65535 result is accepted as a placeholder, so one bad character does not
                // discard the rest of the row; any other out-of-range value ends decoding.
                if ((value < 0 || value > 15) && value != 65535)
                    return;
                potentials.Add(value);
                pos += 8;
            }

            // Exactly 7 widths must remain for the stop character. A leftover of fewer than 7
            // means the row did not end on a character boundary and nothing is reported.
            if (length - pos == 7)
            {
                value = MatchCharacter(widths, pos, -1, 16, 19);
                if (value >= 16 && value <= 19)
                {
                    potentials.Add(value);
                    FindOrAddPath(potentials, first, second);
                }
            }
        }

        /// <summary>
        /// Given the 7 widths of a character, decide which of them are the wide elements
        /// and look the resulting pattern up.
        /// </summary>
        /// <param name="widths">row of bar and space widths</param>
        /// <param name="start">index of the first width of the character</param>
        /// <param name="total">sum of the 7 widths, or -1 to compute it</param>
        /// <param name="low">lowest character value wanted</param>
        /// <param name="high">highest character value wanted</param>
        /// <returns>the character value, -1 if no character, 65535 if not readable</returns>
        private int MatchCharacter(int[] widths, int start, int total, int low, int high)
        {
            int j, k;

            if (total == -1)
            {
                total = 0;
                for (j = 0; j < 7; j++)
                    total += widths[start + j];
            }

            int average = total / 7;
            for (j = 0; j < 7; j++)
            {
                counters[j] = widths[start + j];
                // Elements under a fifth or over three times the average width cannot belong to
                // one character. For widths summing to 70, average 10, anything below 2 or above
                // 30 rejects the window.
                if (counters[j] < average / 5) return -1;  //too narrow
                if (counters[j] > average * 3) return -1;  //too wide
            }

            //now we see which elements are the widest
            int locmax;
            for (k = 0; k < 7; k++)
            {
                locmax = 0;
                int locmaxpos = 0;
                for (j = 0; j < 7; j++)
                {
                    if (counters[j] > locmax)
                    {  //if the value in the matrix is greater than what is considered a current max 
                        locmax = counters[j]; //..set it as the max
                        locmaxpos = j; //..record the index position
                    }
                }
                indexmax[k] = locmaxpos; //save the index position of the MAX value in the locations array
                // Marking the taken maximum as -1 makes each later pass pick the next widest, so
                // indexmax ends up ordered widest first. Ties keep the lowest index.
                counters[locmaxpos] = -1;   //negate the max we saved above so it is not counted twice
            }

            for (j = 0; j < 7; j++)
            {
                chars[j] = '0';
            }

            for (j = 0; j < 3; j++) //the three widest elements are marked as wide
            {
                chars[indexmax[j]] = '1';
            }

            // Start/stop characters are matched purely by their three widest elements and accepted
            // only if they map to A to D.
            if (low == 16 && high == 19) // start/stop characters
            {
                string codebarParse = new string(chars);
                if (CODEBAR_LOOKUP.Contains(codebarParse) == true)
                {
                    int xxx = (int)CODEBAR_LOOKUP[codebarParse];
                    if (xxx >= 16 && xxx <= 19)
                        return xxx;
                }
                return -1;
            }
            else
            {
                // Even positions in a row segment hold bars and odd positions hold spaces, since a
                // character starts on a bar. The three widest must include both kinds, so all
                // three on even positions is read as a direct table lookup without the bar/space
                // balancing below.
                if (indexmax[0] % 2 == 0 && indexmax[1] % 2 == 0 && indexmax[2] % 2 == 0) //if they are all even
                {
                    string codebarParse = new string(chars);
                    return (int)CODEBAR_LOOKUP[codebarParse];
                }
                else
                {
                    for (j = 0; j < 7; j++)
                    {
                        chars[j] = '0';  //clean dirty bit
                    }

                    // Two widest on the same parity: keep the first and take the next widest of
                    // the other parity, so the pattern has one wide bar and one wide space. Only
                    // the top four widths are searched; beyond that the element is reported as
                    // unreadable.
                    if (indexmax[0] % 2 == 0 && indexmax[1] % 2 == 0)
                    {
                        if (indexmax[2] % 2 == 1)
                        {
                            indexmax[1] = indexmax[2];
                        }
                        else if (indexmax[3] % 2 == 1)
                        {
                            indexmax[1] = indexmax[3];
                        }
                        else
                        {
                            // 65535 means "present but not readable". DecodeRow keeps it in the
                            // character list instead of abandoning the row, unlike -1.
                            return 65535;
                        }
                    }
                    else if (indexmax[0] % 2 == 1 && indexmax[1] % 2 == 1)
                    {
                        if (indexmax[2] % 2 == 0)
                        {
                            indexmax[1] = indexmax[2];
                        }
                        else if (indexmax[3] % 2 == 0)
                        {
                            indexmax[1] = indexmax[3];
                        }
                        else
                        {
                            return 65535;
                        }
                    }

                    chars[indexmax[0]] = '1';  //one wide bar
                    chars[indexmax[1]] = '1';  //one wide space

                    string codebarParse = new string(chars);
                    if (CODEBAR_LOOKUP.Contains(codebarParse) == true)
                    {
                        int CODEBARvalue = (int)CODEBAR_LOOKUP[codebarParse];
                        if (CODEBARvalue >= 0 && CODEBARvalue <= 15)
                        {
                            return CODEBARvalue;
                        }
                    }
                    //some check failed
                    return 65535;
                }
            }
        }

        internal override string Transform(string tocnvt)
        {
            string ret = "";
            for (int i = 0; i < tocnvt.Length; i++)
            {
                // Each char of the input is used as an index into CODEBAR_KEY, so it must be a
                // value from 0 to 19.
                ret += CODEBAR_KEY[tocnvt[i]];
            }
            return ret;
        }
    } //end of class

}
