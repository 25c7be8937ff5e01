using System;
using System.Collections;
using System.IO;
using System.Text;

/// <summary>
/// Helpers for moving data between signed byte buffers and streams, plus a string tokenizer.
/// </summary>
public class SupportClass
{
    /// <summary>
    /// Fills target from start and returns the number read. Returns -1 once the stream yields zero
    /// bytes, and 0 without reading when target is empty.
    /// </summary>
    public static int ReadInput(System.IO.Stream sourceStream, sbyte[] target, int start, int count)
    {
        // Returns 0 bytes if not enough space in target
        if (target.Length == 0)
            return 0;

        var receiver = new byte[target.Length];
        // Reads into the same offset of a scratch buffer of target's size, so start plus count
        // must not exceed target.Length or Stream.Read throws.
        int bytesRead = sourceStream.Read(receiver, start, count);

        // Returns -1 if EOF
        if (bytesRead == 0)
            return -1;

        for (int i = start; i < start + bytesRead; i++)
            target[i] = (sbyte) receiver[i];

        return bytesRead;
    }

    public static int ReadInput(System.IO.TextReader sourceTextReader, sbyte[] target, int start, int count)
    {
        // Returns 0 bytes if not enough space in target
        if (target.Length == 0)
            return 0;

        var charArray = new char[target.Length];
        int bytesRead = sourceTextReader.Read(charArray, start, count);

        // Returns -1 if EOF
        if (bytesRead == 0)
            return -1;

        // The cast keeps only the low 8 bits of each char, so a char of 0x141 is stored as 0x41.
        for (int index = start; index < start + bytesRead; index++)
            target[index] = (sbyte) charArray[index];

        return bytesRead;
    }

    public class Tokenizer : IEnumerator
    {
        public Tokenizer(string source)
        {
            chars = source.ToCharArray();
        }

        public Tokenizer(string source, string delimiters)
            : this(source)
        {
            this.delimiters = delimiters;
        }

        public Tokenizer(string source, string delimiters, bool includeDelims)
            : this(source, delimiters)
        {
            this.includeDelims = includeDelims;
        }

        private long currentPos = 0;


        private bool includeDelims = false;

        private char[] chars = null;

        /// <summary>
        /// The default delimiters are space, tab, newline, carriage return and form feed.
        /// </summary>
        private string delimiters = " \t\n\r\f";

        // Summary:
        //     Returns the next token from this string tokenizer.
        //
        // Returns:
        //     The next token from this string tokenizer.
        //
        // Exceptions:
        //   ArgumentOutOfRangeException:
        //     if there are no more tokens in this tokenizer's string.
        public string NextToken()
        {
            return NextToken(delimiters);
        }
        //
        // Summary:
        //     Returns the next token in this string tokenizer's string.
        //
        // Parameters:
        //   delimiters:
        //     The new delimiters for parsing.
        //
        // Returns:
        //     The next token in the string.
        //
        // Exceptions:
        //   ArgumentOutOfRangeException:
        //     if there are no more tokens in this tokenizer's string.
        public string NextToken(string delimiters)
        {
            // The delimiters passed here replace the stored set for every later call, including
            // NextToken() without arguments.
            this.delimiters = delimiters;

            // An empty source throws on the first call.
            if (currentPos == chars.Length)
                throw new ArgumentOutOfRangeException();
            // With includeDelims set, a delimiter at the current position comes back as a
            // one-character token instead of being skipped.
            if (Array.IndexOf(delimiters.ToCharArray(), chars[currentPos]) != -1 && includeDelims)
                return chars[currentPos++].ToString();

            return nextToken(delimiters.ToCharArray());
        }

        // Summary:
        //     Returns the nextToken starting from current position and ending when delimiters
        //     are found
        //
        // Parameters:
        //   delimiters:
        //     The delimiters for parsing.
        //
        // Returns:
        //     The next token in the string.
        //
        // Exceptions:
        //   ArgumentOutOfRangeException:
        //     if there are no more tokens in this tokenizer's string.
        private string nextToken(char[] delimiters)
        {
            string token = "";
            long pos = currentPos;

            //skip possible delimiters
            while (Array.IndexOf(delimiters, chars[currentPos]) != -1)
            {
                //the only way to control the exception is by code
                if (++currentPos == chars.Length)
                {
                    // The position is restored so that a string ending in delimiters reports no
                    // more tokens without consuming them.
                    currentPos = pos;
                    throw new ArgumentOutOfRangeException();
                }
            }

            //getting the token
            while (Array.IndexOf(delimiters, chars[currentPos]) == -1)
            {
                // Runs of delimiters collapse, so "a,,b" split on "," yields "a" then "b". The
                // delimiter that ends a token stays in place and is skipped by the next call.
                token += chars[currentPos];
                if (++currentPos == chars.Length)
                {
                    break;
                }
            }

            return token;
        }

        // Summary:
        //     Tells whether more tokens are available without moving the position.
        //
        // Returns:
        //     true if there are more tokens; false otherwise.
        public bool HasMoreTokens()
        {
            //set the positions
            long pos = currentPos;

            try
            {
                // Peeks by taking a token and restoring the position in finally, whether or not a
                // token was found.
                NextToken();
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            finally
            {
                currentPos = pos;
            }

            return true;
        }

        // Summary:
        //     Returns the number of tokens.
        //
        // Returns:
        //     the number of tokens
        public int Count
        {
            get
            {
                //set the positions
                long pos = currentPos;
                int countTokens = 0;

                try
                {
                    while (true)
                    {
                        // Counts the tokens remaining from the current position, not from the
                        // start, and then restores the position.
                        NextToken();
                        countTokens++;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    currentPos = pos;
                    return countTokens;
                }
            }
        }
        //
        // Summary:
        //     Implemented for the IEnumerator interface.
        //
        // Returns:
        //     the current element
        public object Current
        {
            // Each read of Current consumes a token while MoveNext only peeks, so foreach sees
            // every token once.
            get { return NextToken(); }
        }

        // Summary:
        //     Tells whether there is a next element in the collection.
        //
        // Returns:
        //     True if there are more elements <br> False if there are no more elements.
        public bool MoveNext()
        {
            return HasMoreTokens();
        }

        // Summary:
        //     Reset the Enumeration.
        public void Reset()
        {
            return;
        }
    }

    public static byte[] ToByteArray(sbyte[] sbyteArray)
    {
        byte[] byteArray = null;

        if (sbyteArray != null)
        {
            byteArray = new byte[sbyteArray.Length];
            // The cast reinterprets each value, so -1 becomes 255 and -128 becomes 128. Null input
            // gives null.
            for (int index = 0; index < sbyteArray.Length; index++)
                byteArray[index] = (byte) sbyteArray[index];
        }
        return byteArray;
    }

    /// <summary>
    /// Converts a string to an array of bytes
    /// </summary>
    /// <param name="sourceString">The string to be converted</param>
    /// <returns>The new array of bytes</returns>
    public static byte[] ToByteArray(string sourceString)
    {
        return Encoding.UTF8.GetBytes(sourceString);
    }

    public static byte[] ToByteArray(object[] tempObjectArray)
    {
        byte[] byteArray = null;

        if (tempObjectArray != null)
        {
            byteArray = new byte[tempObjectArray.Length];
            // Unboxing requires each element to be a boxed byte; any other element type throws
            // InvalidCastException.
            for (int index = 0; index < tempObjectArray.Length; index++)
                byteArray[index] = (byte) tempObjectArray[index];
        }
        return byteArray;
    }
} // end of SupportClass
