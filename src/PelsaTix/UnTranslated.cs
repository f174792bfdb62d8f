/*
 * A plain record pairing a value name with a row index.
 */
using System;

namespace PelsaTix
{
    public class UnTranslated
    {
        public string strValueName { get; set; }
        public Int32 nRowIndex { get; set; }
        public UnTranslated()
        {
        }
    }
}
