/*
 * Exception that carries a replacement cell value in newCellValue, set once by its constructor.
 */
using System;

namespace Definition
{
    public class CorrectCellException : Exception
    {
        public string newCellValue { get; private set; }

        public CorrectCellException(string newCellValue)
        {
            this.newCellValue = newCellValue;
        }
    }
}
