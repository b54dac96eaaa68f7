/*
 * Maps printer result bytes and names to three shared instances, OK, NoPrinter and CheckPaper,
 * which are compared by reference.
 */
using System;

namespace melnolia.common.router.miura.message
{
    public class PrintError
    {

        public static PrintError OK = new PrintError(0x0);
        public static PrintError NoPrinter = new PrintError(0x2);
        public static PrintError CheckPaper = new PrintError(0x8c);

        private byte value;

        private PrintError(byte value)
        {
            this.value = value;
        }

        public byte Value
        {
            get { return value; }
        }

        /// <summary>
        /// Only 0x0 and 0x8c have their own results; every other byte, 0x2 included, returns
        /// NoPrinter.
        /// </summary>
        public static PrintError get(byte value)
        {
            if (value == OK.Value)
                return OK;
            if (value == CheckPaper.Value)
                return CheckPaper;
            return NoPrinter;
        }

        /// <summary>
        /// Names match without regard to case; any other name, including "NoPrinter", falls through
        /// to NoPrinter.
        /// </summary>
        public static PrintError get(String name)
        {
            if (name.Equals("OK", StringComparison.OrdinalIgnoreCase))
                return OK;
            if (name.Equals("CheckPaper", StringComparison.OrdinalIgnoreCase))
                return CheckPaper;
            return NoPrinter;
        }

        /// <summary>
        /// Uses reference equality, so any instance other than NoPrinter and CheckPaper prints
        /// "OK".
        /// </summary>
        public override string ToString()
        {

            if (this == NoPrinter)
                return "NoPrinter";
            if (this == CheckPaper)
                return "CheckPaper";
            return "OK";

        }

    }
}
