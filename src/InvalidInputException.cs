/*
 * An exception for bad formula input that records where the offending text lies, as an offset and
 * length given directly or taken from a token's Location and Length.
 */
using System;
using alvinor.Input;

namespace alvinor
{
    [Serializable]
    class InvalidInputException : Exception
    {
        /// <summary>
        /// This constructor leaves Offset and Length at zero.
        /// </summary>
        public InvalidInputException() {}
     
        public InvalidInputException(string message, int offset, int length)
            : base(message)
        {
            this.offset = offset;
            this.length = length;
        }

        public InvalidInputException(string message, Token tok) : this(message, tok.Location, tok.Length)
        {
        }

        public int Offset
        {
            get { return offset;}
        }

        public int Length
        {
            get { return length; }
        }


        private int offset;
        private int length;
    }
}
